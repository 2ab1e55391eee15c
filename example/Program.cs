// Does the game's part for the mod: loads its Defs, puts on a map the devices and drones that each
// input line names, runs one rare tick and prints what the devices and pawns show.
using System.Globalization;
using System.Reflection;
using System.Xml.Linq;
using PsychicDroneShield;
using RimWorld;
using Verse;

// Reads every top-level element of every XML file under Defs and its subfolders into one flat
// list, so the kinds of Def are told apart only by element name.
List<XElement> defs = Directory.GetFiles("Defs", "*.xml", SearchOption.AllDirectories).SelectMany(f => XDocument.Load(f).Root!.Elements()).ToList();
// The stub ThoughtDef holds no data, so object identity is the only link between a def, its
// defName here and its stage labels below; a defName that appears twice makes ToDictionary throw.
Dictionary<string, ThoughtDef> thoughts = defs.Where(d => d.Name == "ThoughtDef").ToDictionary(d => (string)d.Element("defName")!, d => new ThoughtDef());
// Keeps each thought's stage labels in XML order, so a memory's CurStageIndex picks its label
// directly: stage 2 prints the label of the third li.
Dictionary<ThoughtDef, string[]> labels = defs.Where(d => d.Name == "ThoughtDef").ToDictionary(d => thoughts[(string)d.Element("defName")!], d => d.Element("stages")!.Elements("li").Select(s => (string)s.Element("label")!).ToArray());
Dictionary<string, XElement> thingDefs = defs.Where(d => d.Name == "ThingDef").ToDictionary(d => (string)d.Element("defName")!);
// Searches both the stub assembly and the mod's assembly, so XML Class and compClass values can
// name types from either.
Type[] types = typeof(Thing).Assembly.GetTypes().Concat(typeof(CompPsychicDroneShield).Assembly.GetTypes()).ToArray();
// A name matches as written or with a Verse. or RimWorld. prefix; First throws when nothing
// matches.
Type TypeNamed(string name) => types.First(t => new[] { name, "Verse." + name, "RimWorld." + name }.Contains(t.FullName));
// Turns XML field text into the field's type: floats use the invariant culture so "0.5" parses in
// any locale, Type fields go through TypeNamed, and any other field is taken as a ThoughtDef
// defName.
object Value(Type type, string text) => type == typeof(float) ? float.Parse(text, CultureInfo.InvariantCulture) : type == typeof(Type) ? TypeNamed(text) : thoughts[text];

Map map = new Map();
Pawn[] pawns = { new Pawn(Gender.Male, true), new Pawn(Gender.Female, true), new Pawn(Gender.None, false) };
// Indexed in step with pawns, so the two arrays must keep the same order and length.
string[] pawnNames = { "male colonist", "female colonist", "animal" };
foreach (Pawn pawn in pawns)
{
    pawn.SpawnSetup(map);
}

List<(string Name, ThingWithComps Thing)> devices = new();
string? line;
while ((line = Console.ReadLine()) != null)
{
    List<(string Name, bool PowerOn)> wantedDevices = new();
    List<GameCondition> drones = new();
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    string? unknown = null;
    foreach (string word in words)
    {
        string[] parts = word.Split(':');
        // A device word is a ThingDef defName, either bare for a powered device or with ":off";
        // any other suffix such as ":on" drops through to the later checks.
        if (thingDefs.ContainsKey(parts[0]) && (parts.Length == 1 || parts is [_, "off"]))
        {
            wantedDevices.Add((parts[0], parts.Length == 1));
        }
        else if (parts.Length == 2 && Enum.IsDefined(typeof(Gender), parts[0]) && Enum.IsDefined(typeof(PsychicDroneLevel), parts[1]))
        {
            drones.Add(new GameCondition_PsychicEmanation { gender = Enum.Parse<Gender>(parts[0]), level = Enum.Parse<PsychicDroneLevel>(parts[1]) });
        }
        else
        {
            // Only the first bad word is reported, and the continue below leaves the previous
            // line's devices and drones in place.
            unknown ??= word;
        }
    }

    if (unknown != null)
    {
        Console.WriteLine($"unknown device, gender or level: {unknown}; line skipped");
        continue;
    }

    // Each accepted line gives the whole set of devices. Destroy takes the old ones off the map,
    // so the coming tick no longer reaches them.
    devices.ForEach(d => d.Thing.Destroy());
    devices.Clear();
    foreach ((string name, bool powerOn) in wantedDevices)
    {
        ThingWithComps thing = new ThingWithComps();
        // Builds one CompProperties per li: its Class attribute picks the type, and each child
        // element sets the public field of the same name through Value.
        thing.InitializeComps(thingDefs[name].Element("comps")!.Elements("li").Select(li =>
        {
            CompProperties props = (CompProperties)Activator.CreateInstance(TypeNamed((string)li.Attribute("Class")!))!;
            foreach (XElement field in li.Elements())
            {
                FieldInfo info = props.GetType().GetField(field.Name.LocalName)!;
                info.SetValue(props, Value(info.FieldType, field.Value));
            }

            return props;
        }).ToArray());
        thing.SpawnSetup(map);
        CompPowerTrader? power = thing.TryGetComp<CompPowerTrader>();
        if (power != null)
        {
            // Set after SpawnSetup, and only on devices whose Def has a power comp.
            power.PowerOn = powerOn;
        }

        devices.Add((name, thing));
    }

    // Drones are replaced, not added to. A line with no words therefore clears all devices and
    // drones before the tick.
    map.gameConditionManager.ActiveConditions.Clear();
    map.gameConditionManager.ActiveConditions.AddRange(drones);
    map.TickRare();

    foreach ((string name, ThingWithComps thing) in devices)
    {
        // A device with no shield comp prints nothing after its colon, because the null result
        // interpolates as empty.
        Console.WriteLine($"{name}: {thing.TryGetComp<CompPsychicDroneShield>()?.CompInspectStringExtra()}");
    }

    for (int i = 0; i < pawns.Length; i++)
    {
        // Takes the first memory found among the known thought defs. The animal's mood is null, so
        // the ?. gives null and it prints "no thought".
        Thought_Memory? memory = labels.Keys.Select(def => pawns[i].needs.mood?.thoughts.memories.GetFirstMemoryOfDef(def)).FirstOrDefault(m => m != null);
        Console.WriteLine($"{pawnNames[i]}: " + (memory == null ? "no thought" : $"stage {memory.CurStageIndex}, {labels[memory.def][memory.CurStageIndex]}"));
    }
}
