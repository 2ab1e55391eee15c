// Stand-in for the game's RimWorld types that the mod calls: moods, memories, power and psychic
// drone conditions. Not the game.
using System.Collections.Generic;
using Verse;

namespace RimWorld
{
    public enum PsychicDroneLevel { None, GoodMedium, BadLow, BadMedium, BadHigh, BadExtreme }

    public class ThoughtDef { }

    public class Thought_Memory
    {
        public ThoughtDef def;

        public int age;

        public int CurStageIndex { get; set; }

        public void Renew() => age = 0;
    }

    public class MemoryThoughtHandler
    {
        private readonly List<Thought_Memory> memories = new List<Thought_Memory>();

        public Thought_Memory GetFirstMemoryOfDef(ThoughtDef def) => memories.Find(m => m.def == def);

        public void RemoveMemory(Thought_Memory memory) => memories.Remove(memory);

        public void TryGainMemoryFast(ThoughtDef def, int stage) => memories.Add(new Thought_Memory { def = def, CurStageIndex = stage });

        public void RemoveMemoriesOfDef(ThoughtDef def) => memories.RemoveAll(m => m.def == def);
    }

    public class ThoughtHandler
    {
        public MemoryThoughtHandler memories = new MemoryThoughtHandler();
    }

    public class Need_Mood
    {
        public ThoughtHandler thoughts = new ThoughtHandler();
    }

    public class Pawn_NeedsTracker
    {
        public Need_Mood mood;
    }

    public class CompProperties_Power : CompProperties { }

    public class CompPowerTrader : ThingComp
    {
        public bool PowerOn { get; set; } = true;
    }

    public class GameCondition { }

    public class GameCondition_PsychicEmanation : GameCondition
    {
        public Gender gender;

        public PsychicDroneLevel level;
    }

    public class GameConditionManager
    {
        public List<GameCondition> ActiveConditions { get; } = new List<GameCondition>();
    }
}
