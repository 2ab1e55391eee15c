/*
 * Holds each shield device's settings: the mood thought it applies, and a protection factor that
 * picks which range of that thought's stages is used.
 */
using RimWorld;
using Verse;

namespace PsychicDroneShield
{
    public class CompProperties_PsychicDroneShield : CompProperties
    {
        public ThoughtDef thoughtDef;

        public float protectionFactor = 1f;

        public CompProperties_PsychicDroneShield()
        {
            compClass = typeof(CompPsychicDroneShield);
        }
    }
}
