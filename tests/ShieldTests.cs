/*
 * Runs the drone shield comp on the stub map and checks which memory, if any, the colonists get
 * after a rare tick. xUnit builds a new instance per test, so each test starts with a fresh map,
 * two humanlike colonists and a moodless animal. A test spawns and powers its devices, puts drones
 * straight into the map's active condition list, then calls TickRare, so the tick sees exactly
 * what is in that list at that moment. Together the cases fix the stage for each level and factor,
 * which drone and which shield win, when a memory is renewed, replaced or removed, and the inspect
 * text.
 */
using System;
using System.Collections.Generic;
using PsychicDroneShield;
using RimWorld;
using Verse;
using Xunit;

public class ShieldTests
{
    private readonly Map map = new Map();

    private readonly ThoughtDef thought = new ThoughtDef();

    private readonly Pawn male = new Pawn(Gender.Male, true);

    private readonly Pawn female = new Pawn(Gender.Female, true);

    public ShieldTests()
    {
        male.SpawnSetup(map);
        female.SpawnSetup(map);
        // The animal has no mood, so every tick runs with a pawn that can hold no thought.
        new Pawn(Gender.Male, false).SpawnSetup(map);
    }

    private List<GameCondition> Conditions => map.gameConditionManager.ActiveConditions;

    /// <summary>
    /// Power is set after spawning. The stub's power comp starts on, so only powerOn false changes
    /// anything.
    /// </summary>
    private ThingWithComps Device(float factor, ThoughtDef def = null, bool powerOn = true)
    {
        ThingWithComps device = new ThingWithComps();
        device.InitializeComps(
            new CompProperties_PsychicDroneShield { protectionFactor = factor, thoughtDef = def ?? thought },
            new CompProperties_Power { compClass = typeof(CompPowerTrader) });
        device.SpawnSetup(map);
        device.TryGetComp<CompPowerTrader>().PowerOn = powerOn;
        return device;
    }

    private static GameCondition Drone(Gender gender, PsychicDroneLevel level) => new GameCondition_PsychicEmanation { gender = gender, level = level };

    /// <summary>
    /// Valid only for humanlike pawns; on the animal, mood is null.
    /// </summary>
    private Thought_Memory Memory(Pawn pawn, ThoughtDef def = null) => pawn.needs.mood.thoughts.memories.GetFirstMemoryOfDef(def ?? thought);

    [Theory]
    [InlineData(PsychicDroneLevel.BadLow, 0.5f, 0)]
    [InlineData(PsychicDroneLevel.BadMedium, 0.5f, 1)]
    [InlineData(PsychicDroneLevel.BadHigh, 0.5f, 2)]
    [InlineData(PsychicDroneLevel.BadExtreme, 0.5f, 3)]
    [InlineData(PsychicDroneLevel.BadLow, 1f, 4)]
    public void StageFollowsLevelAndFactor(PsychicDroneLevel level, float factor, int stage)
    {
        Device(factor);
        Conditions.Add(Drone(Gender.None, level));
        map.TickRare();
        Assert.Equal(stage, Memory(male).CurStageIndex);
        Assert.Equal(stage, Memory(female).CurStageIndex);
    }

    [Fact]
    public void StrongestBadDroneReachingTheGenderCounts()
    {
        Device(0.5f);
        // The plain GameCondition and the GoodMedium drone must count for nothing. The male takes
        // the stronger male-only BadHigh, which gives stage 2. The female gets only the ungendered
        // BadLow, which gives stage 0.
        Conditions.AddRange(new[] { new GameCondition(), Drone(Gender.None, PsychicDroneLevel.BadLow), Drone(Gender.Male, PsychicDroneLevel.BadHigh), Drone(Gender.Female, PsychicDroneLevel.GoodMedium) });
        map.TickRare();
        Assert.Equal(2, Memory(male).CurStageIndex);
        Assert.Equal(0, Memory(female).CurStageIndex);
    }

    [Fact]
    public void OnlyTheBestActiveShieldActs()
    {
        ThoughtDef weaker = new ThoughtDef(), unpowered = new ThoughtDef(), lowerId = new ThoughtDef(), higherId = new ThoughtDef();
        Device(0.5f, weaker);
        Device(2f, unpowered, false);
        // The unpowered factor-2 device must lose despite its factor, and 0.5 loses to 1. The tie
        // at 1 must go to the lower thingIDNumber, not to the device listed first on the map.
        ThingWithComps first = Device(1f, lowerId);
        Device(1f, higherId);
        // Respawned, it keeps the lower ID but comes last on the map.
        first.DeSpawn();
        first.SpawnSetup(map);
        Conditions.Add(Drone(Gender.None, PsychicDroneLevel.BadLow));
        map.TickRare();
        Assert.NotNull(Memory(male, lowerId));
        Assert.All(new[] { weaker, unpowered, higherId }, def => Assert.Null(Memory(male, def)));
    }

    [Fact]
    public void SameStageRenewsAndNewStageReplaces()
    {
        Device(0.5f);
        Conditions.Add(Drone(Gender.None, PsychicDroneLevel.BadMedium));
        map.TickRare();
        Thought_Memory memory = Memory(male);
        // An age set by hand shows a renewal as a reset to 0 on the same object, not as a new
        // memory.
        memory.age = 5000;
        map.TickRare();
        Assert.Same(memory, Memory(male));
        Assert.Equal(0, memory.age);
        // BadMedium stays in the list, so the stronger BadHigh must replace the stage-1 memory
        // with stage 2.
        Conditions.Add(Drone(Gender.None, PsychicDroneLevel.BadHigh));
        map.TickRare();
        Assert.Equal(2, Memory(male).CurStageIndex);
    }

    [Fact]
    public void ThoughtIsRemovedWithoutActiveShieldOrBadDrone()
    {
        CompPowerTrader power = Device(1f).TryGetComp<CompPowerTrader>();
        // Three ways the thought must end: power off, no conditions, or only a good drone. Each
        // pass first restores power and a lone BadLow drone and confirms the memory exists.
        Action[] endings = { () => power.PowerOn = false, () => Conditions.Clear(), () => Conditions[0] = Drone(Gender.None, PsychicDroneLevel.GoodMedium) };
        foreach (Action end in endings)
        {
            power.PowerOn = true;
            Conditions.Clear();
            Conditions.Add(Drone(Gender.None, PsychicDroneLevel.BadLow));
            map.TickRare();
            Assert.NotNull(Memory(male));
            end();
            map.TickRare();
            Assert.Null(Memory(male));
        }
    }

    [Fact]
    public void InspectStringTellsTheMode()
    {
        string Inspect(ThingWithComps device) => device.TryGetComp<CompPsychicDroneShield>().CompInspectStringExtra();
        // The three devices share the map, but only each one's own text is checked, not which one
        // acts.
        Assert.Equal("Psychic shield: offline", Inspect(Device(1f, powerOn: false)));
        Assert.Equal("Psychic shield: full protection", Inspect(Device(1f)));
        Assert.Equal("Psychic shield: partial dampening", Inspect(Device(0.5f)));
    }
}
