/*
 * Every shield device runs this check on each rare tick. Only the active shield with the highest
 * protection factor does any work; ties go to the lowest thing ID. That shield gathers the map's
 * psychic emanation conditions that are at a bad level. For each humanlike pawn, it finds the
 * strongest wave that reaches the pawn's gender and sets its thought to a stage chosen from that
 * wave level and the protection factor. When no shield is active, or no bad wave is present, the
 * thought is removed from every spawned pawn.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;

namespace PsychicDroneShield
{
    public class CompPsychicDroneShield : ThingComp
    {
        private const int DampenerStageOffset = 0;

        /// <summary>
        /// Full-protection devices use stages 4 to 7 and partial ones use stages 0 to 3, so the
        /// thought def needs eight stages in that order.
        /// </summary>
        private const int ProjectorStageOffset = 4;

        private CompProperties_PsychicDroneShield Props => (CompProperties_PsychicDroneShield)props;

        /// <summary>
        /// Inactive shields still run this so that thoughts get cleared once no shield is active.
        /// Among active shields, only the first one in ActiveShieldsOnMap order goes on.
        /// </summary>
        public override void CompTickRare()
        {
            Map map = parent.Map;
            if (map == null)
            {
                return;
            }

            List<CompPsychicDroneShield> activeShields = ActiveShieldsOnMap(map);
            if (activeShields.Count == 0)
            {
                RemoveShieldThoughts(map);
                return;
            }

            // The sort breaks ties on thingIDNumber, so exactly one active shield passes this
            // check each tick.
            if (activeShields[0] != this)
            {
                return;
            }

            List<DroneSignal> badDrones = ActiveBadPsychicDrones(map);
            // Removes thoughts left from earlier ticks once every bad wave has ended.
            if (badDrones.Count == 0)
            {
                RemoveShieldThoughts(map);
                return;
            }

            ApplyShieldThoughts(map, badDrones);
        }

        public override string CompInspectStringExtra()
        {
            if (!IsActive)
            {
                return "Psychic shield: offline";
            }

            // A factor of 1 or more counts as full protection, the same threshold StageFor uses.
            string mode = Props.protectionFactor >= 1f ? "full protection" : "partial dampening";
            return "Psychic shield: " + mode;
        }

        private bool IsBestActiveShieldOnMap()
        {
            List<CompPsychicDroneShield> activeShields = ActiveShieldsOnMap(parent.Map);
            return activeShields.Count > 0 && activeShields[0] == this;
        }

        /// <summary>
        /// Things without this comp yield null, and the null-conditional filter drops them. After
        /// sorting, index 0 is the shield with the highest factor, with the lowest ID winning ties.
        /// </summary>
        private static List<CompPsychicDroneShield> ActiveShieldsOnMap(Map map)
        {
            return map.listerThings.AllThings
                .Select(t => t.TryGetComp<CompPsychicDroneShield>())
                .Where(c => c?.IsActive ?? false)
                .OrderByDescending(c => c.Props.protectionFactor)
                .ThenBy(c => c.parent.thingIDNumber)
                .ToList();
        }

        private bool IsActive
        {
            get
            {
                // Devices without a power comp count as always powered.
                if (!parent.Spawned || parent.Destroyed)
                {
                    return false;
                }

                CompPowerTrader power = parent.TryGetComp<CompPowerTrader>();
                return power == null || power.PowerOn;
            }
        }

        private void ApplyShieldThoughts(Map map, List<DroneSignal> badDrones)
        {
            // Ineligible pawns, and pawns that no matching wave reaches, have the thought removed
            // so it does not linger on them.
            foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned)
            {
                if (!IsEligiblePawn(pawn))
                {
                    RemoveShieldThought(pawn);
                    continue;
                }

                DroneSignal strongest = StrongestDroneAffecting(pawn, badDrones);
                if (strongest.Level == PsychicDroneLevel.None)
                {
                    RemoveShieldThought(pawn);
                    continue;
                }

                int stage = StageFor(strongest.Level);
                // If the stage has changed, the old memory is replaced rather than renewed. For
                // example, stage 1 from a medium wave becomes stage 2 when the wave rises to high.
                // An unchanged stage only renews the memory.
                Thought_Memory existingThought = pawn.needs?.mood?.thoughts?.memories?.GetFirstMemoryOfDef(Props.thoughtDef);
                if (existingThought != null && existingThought.CurStageIndex != stage)
                {
                    pawn.needs.mood.thoughts.memories.RemoveMemory(existingThought);
                    existingThought = null;
                }

                if (existingThought == null)
                {
                    pawn.needs.mood.thoughts.memories.TryGainMemoryFast(Props.thoughtDef, stage);
                }
                else
                {
                    existingThought.Renew();
                }
            }
        }

        /// <summary>
        /// Example: a BadHigh wave gives stage 2 at factor 0.5, and 2 + 4 = 6 at factor 1. Any
        /// level outside the four bad ones falls back to stage 0 plus the offset.
        /// </summary>
        private int StageFor(PsychicDroneLevel level)
        {
            int baseStage;
            switch (level)
            {
                case PsychicDroneLevel.BadLow:
                    baseStage = DampenerStageOffset + 0;
                    break;
                case PsychicDroneLevel.BadMedium:
                    baseStage = DampenerStageOffset + 1;
                    break;
                case PsychicDroneLevel.BadHigh:
                    baseStage = DampenerStageOffset + 2;
                    break;
                case PsychicDroneLevel.BadExtreme:
                    baseStage = DampenerStageOffset + 3;
                    break;
                default:
                    baseStage = DampenerStageOffset + 0;
                    break;
            }

            return baseStage + (Props.protectionFactor >= 1f ? ProjectorStageOffset : 0);
        }

        /// <summary>
        /// A wave whose Gender is None reaches every pawn, while a gendered wave reaches only pawns
        /// of that gender. Any bad level beats the None starting value. When two waves have equal
        /// levels, the first one found is kept.
        /// </summary>
        private DroneSignal StrongestDroneAffecting(Pawn pawn, List<DroneSignal> badDrones)
        {
            DroneSignal strongest = DroneSignal.None;
            foreach (DroneSignal drone in badDrones)
            {
                if (drone.Gender != Gender.None && drone.Gender != pawn.gender)
                {
                    continue;
                }

                if (drone.Level > strongest.Level)
                {
                    strongest = drone;
                }
            }

            return strongest;
        }

        private static bool IsEligiblePawn(Pawn pawn)
        {
            // The memories check lets ApplyShieldThoughts dereference
            // pawn.needs.mood.thoughts.memories without null checks.
            return pawn != null && pawn.RaceProps?.Humanlike == true && pawn.needs?.mood?.thoughts?.memories != null;
        }

        /// <summary>
        /// Covers all spawned pawns whether eligible or not; RemoveShieldThought tolerates pawns
        /// without mood needs.
        /// </summary>
        private void RemoveShieldThoughts(Map map)
        {
            foreach (Pawn pawn in map.mapPawns.AllPawnsSpawned)
            {
                RemoveShieldThought(pawn);
            }
        }

        private void RemoveShieldThought(Pawn pawn)
        {
            if (pawn == null)
            {
                return;
            }

            pawn.needs?.mood?.thoughts?.memories?.RemoveMemoriesOfDef(Props.thoughtDef);
        }

        /// <summary>
        /// Keeps only levels from BadLow upward, which relies on the bad levels coming after BadLow
        /// in the enum. Good levels and None are skipped.
        /// </summary>
        private static List<DroneSignal> ActiveBadPsychicDrones(Map map)
        {
            List<DroneSignal> drones = new List<DroneSignal>();
            foreach (GameCondition condition in map.gameConditionManager.ActiveConditions)
            {
                GameCondition_PsychicEmanation emanation = condition as GameCondition_PsychicEmanation;
                if (emanation == null)
                {
                    continue;
                }

                PsychicDroneLevel level = PsychicDroneLevelUtility.GetLevel(emanation);
                if (level >= PsychicDroneLevel.BadLow)
                {
                    drones.Add(new DroneSignal(PsychicDroneLevelUtility.GetGender(emanation), level));
                }
            }

            return drones;
        }

        /// <summary>
        /// Pairs a wave's target gender with its level. None serves as the starting value when
        /// searching for the strongest wave.
        /// </summary>
        private struct DroneSignal
        {
            public static readonly DroneSignal None = new DroneSignal(Gender.None, PsychicDroneLevel.None);

            public readonly Gender Gender;

            public readonly PsychicDroneLevel Level;

            public DroneSignal(Gender gender, PsychicDroneLevel level)
            {
                Gender = gender;
                Level = level;
            }
        }
    }
}
