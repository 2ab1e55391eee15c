/*
 * Reads the target gender and level of a psychic emanation condition through reflection. The
 * fields named "gender" and "level", public or not, are looked up once when the class first loads.
 * If a field is not found, the getters return Gender.None or PsychicDroneLevel.None, which the
 * shield treats as a wave for every gender or one to ignore.
 */
using System.Reflection;
using RimWorld;
using Verse;

namespace PsychicDroneShield
{
    internal static class PsychicDroneLevelUtility
    {
        private static readonly FieldInfo GenderField = typeof(GameCondition_PsychicEmanation).GetField("gender", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        private static readonly FieldInfo LevelField = typeof(GameCondition_PsychicEmanation).GetField("level", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);

        public static Gender GetGender(GameCondition_PsychicEmanation condition)
        {
            if (GenderField == null)
            {
                return Gender.None;
            }

            // The cast unboxes the field value, so the field must hold a Gender.
            return (Gender)GenderField.GetValue(condition);
        }

        public static PsychicDroneLevel GetLevel(GameCondition_PsychicEmanation condition)
        {
            if (LevelField == null)
            {
                return PsychicDroneLevel.None;
            }

            return (PsychicDroneLevel)LevelField.GetValue(condition);
        }
    }
}
