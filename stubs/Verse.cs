// Stand-in for the game's Verse types that the mod calls, with the little of the host that runs
// them: comps made from their properties, things spawned on a map, rare ticks. Not the game.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse
{
    public enum Gender { None, Male, Female }

    public class CompProperties
    {
        public Type compClass;
    }

    public class ThingComp
    {
        public ThingWithComps parent;

        public CompProperties props;

        public virtual void CompTickRare() { }

        public virtual string CompInspectStringExtra() => null;
    }

    public class Thing
    {
        private static int nextThingID;

        public int thingIDNumber = -1;

        public Map Map { get; private set; }

        public bool Spawned => Map != null;

        public bool Destroyed { get; private set; }

        /// <summary>
        /// The game's SpawnSetup also takes a respawningAfterLoad flag; this one takes only the
        /// map, and it gives an ID only on the first spawn.
        /// </summary>
        public void SpawnSetup(Map map)
        {
            if (thingIDNumber < 0)
            {
                thingIDNumber = nextThingID++;
            }

            Map = map;
            map.listerThings.AllThings.Add(this);
            if (this is Pawn pawn)
            {
                map.mapPawns.AllPawnsSpawned.Add(pawn);
            }
        }

        public void DeSpawn()
        {
            Map.listerThings.AllThings.Remove(this);
            Map.mapPawns.AllPawnsSpawned.Remove(this as Pawn);
            Map = null;
        }

        public void Destroy()
        {
            if (Spawned)
            {
                DeSpawn();
            }

            Destroyed = true;
        }
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> comps = new List<ThingComp>();

        /// <summary>
        /// This stub takes the properties as arguments and builds one comp from each compClass; the
        /// game's InitializeComps takes no arguments and reads them from the thing's def.
        /// </summary>
        public void InitializeComps(params CompProperties[] allProps)
        {
            foreach (CompProperties props in allProps)
            {
                ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comp.props = props;
                comps.Add(comp);
            }
        }
    }

    public static class ThingCompUtility
    {
        public static T TryGetComp<T>(this Thing thing) where T : ThingComp => (thing as ThingWithComps)?.comps.OfType<T>().FirstOrDefault();
    }

    public class RaceProperties
    {
        public bool Humanlike;
    }

    public class Pawn : ThingWithComps
    {
        public Gender gender;

        public Pawn_NeedsTracker needs = new Pawn_NeedsTracker();

        public Pawn(Gender gender, bool humanlike)
        {
            this.gender = gender;
            RaceProps = new RaceProperties { Humanlike = humanlike };
            // Only humanlikes have a mood.
            needs.mood = humanlike ? new Need_Mood() : null;
        }

        public RaceProperties RaceProps { get; }
    }

    public class ListerThings
    {
        public List<Thing> AllThings { get; } = new List<Thing>();
    }

    public class MapPawns
    {
        public List<Pawn> AllPawnsSpawned { get; } = new List<Pawn>();
    }

    public class Map
    {
        public ListerThings listerThings = new ListerThings();

        public MapPawns mapPawns = new MapPawns();

        public GameConditionManager gameConditionManager = new GameConditionManager();

        public void TickRare()
        {
            foreach (ThingWithComps thing in listerThings.AllThings.OfType<ThingWithComps>().ToList())
            {
                foreach (ThingComp comp in thing.comps)
                {
                    comp.CompTickRare();
                }
            }
        }
    }
}
