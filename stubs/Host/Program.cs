// Stand-in for the game's start: loads the given mod folders as the game does (About, Assemblies,
// Defs, Patches, Keyed, Mod classes, [StaticConstructorOnStartup], [DefOf]), then runs a map from a
// script read on standard input, one command a line. Not the game.
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using System.Xml.XPath;
using RimWorld;
using Verse;
using Verse.AI;

namespace Host;

public static class Program
{
	public static Map map;
	static readonly List<Assembly> assemblies = [typeof(Def).Assembly];
	static readonly List<Action> crossRefs = new();

	public static void Main(string[] args)
	{
		Load(args);
		Run(Console.In);
	}

	public static void Load(IEnumerable<string> modDirs)
	{
		var mods = modDirs.Prepend(Path.Combine(AppContext.BaseDirectory, "Core")).Select(dir => new ModContentPack
			{ RootDir = dir, PackageId = XDocument.Load(Path.Combine(dir, "About/About.xml")).Root.Element("packageId").Value }).ToList();
		LoadedModManager.RunningMods.AddRange(mods);
		foreach (var mod in mods)
		{
			var loaded = Files(mod, "Assemblies", "*.dll").Select(Assembly.LoadFrom).ToList();
			assemblies.AddRange(loaded);
			foreach (var t in loaded.SelectMany(a => a.GetTypes()).Where(t => t.IsSubclassOf(typeof(Mod))))
				Activator.CreateInstance(t, mod);
		}
		var defs = new XElement("Defs", mods.SelectMany(m => Files(m, "Defs", "*.xml")).SelectMany(f => XDocument.Load(f).Root.Elements()));
		foreach (var op in mods.SelectMany(m => Files(m, "Patches", "*.xml")).SelectMany(f => XDocument.Load(f).Root.Elements("Operation")))
		{
			// Only PatchOperationAddModExtension is applied here, and any other operation class is
			// just logged as an error; the game also runs its other patch operations, such as
			// adding, removing or replacing nodes.
			if (op.Attribute("Class")?.Value != "PatchOperationAddModExtension") Log.Error("Unknown patch operation " + op.Attribute("Class")?.Value);
			else foreach (var node in new XDocument(defs).XPathSelectElements(op.Element("xpath").Value).ToList())
			{
				if (node.Element("modExtensions") == null) node.Add(new XElement("modExtensions"));
				node.Element("modExtensions").Add(op.Element("value").Elements());
			}
		}
		// Each top-level def element is read as it stands, and only its MayRequire attribute is
		// checked. The game also merges a def with its ParentName parent and skips Abstract ones.
		foreach (var e in defs.Elements().Where(Required))
		{
			var def = (Def)FromXml(e, TypeNamed(e.Name.LocalName));
			DefDatabase.defs[(def.GetType(), def.defName)] = def;
		}
		crossRefs.ForEach(a => a());
		// Only the English Keyed folder is read; the game loads the active language and falls back
		// to English.
		foreach (var e in mods.SelectMany(m => Files(m, "Languages/English/Keyed", "*.xml")).SelectMany(f => XDocument.Load(f).Root.Elements()))
			LanguageDatabase.keyed[e.Name.LocalName] = e.Value;
		var types = assemblies.SelectMany(a => a.GetTypes()).ToList();
		foreach (var f in types.Where(t => t.IsDefined(typeof(DefOf))).SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)))
		{
			var modId = f.GetCustomAttribute<MayRequireAttribute>()?.modId;
			if (modId != null && !ModsConfig.IsActive(modId)) continue;
			var def = DefDatabase.GetNamed(f.FieldType, f.Name);
			if (def == null) Log.Error($"{f.DeclaringType.Name}.{f.Name}: no {f.FieldType.Name} of that name");
			f.SetValue(null, def);
		}
		foreach (var t in types.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup))))
			RuntimeHelpers.RunClassConstructor(t.TypeHandle);
	}

	static IEnumerable<string> Files(ModContentPack mod, string folder, string pattern)
	{
		var dir = Path.Combine(mod.RootDir, folder);
		return Directory.Exists(dir) ? Directory.GetFiles(dir, pattern, SearchOption.AllDirectories).Order() : [];
	}

	static bool Required(XElement e) => e.Attribute("MayRequire") is not { } r || ModsConfig.IsActive(r.Value);

	/// <summary>
	/// A short name is looked up only in Verse, Verse.AI and RimWorld. The game's type lookup also
	/// tries further namespaces, such as RimWorld.Planet and Verse.Sound.
	/// </summary>
	static Type TypeNamed(string name) => assemblies.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.FullName == name ||
		t.Name == name && t.Namespace is "Verse" or "Verse.AI" or "RimWorld") ?? throw new Exception("No type named " + name);

	/// <summary>Reads an object from XML as the game's def loader does: fields by name, li lists, Class attributes, defs by defName.</summary>
	static object FromXml(XElement e, Type type)
	{
		if (e.Attribute("Class") is { } cls) type = TypeNamed(cls.Value);
		if (type == typeof(string)) return e.Value;
		if (type == typeof(Type)) return TypeNamed(e.Value);
		if (type.IsEnum) return Enum.Parse(type, e.Value);
		if (type.IsPrimitive) return Convert.ChangeType(e.Value, type, CultureInfo.InvariantCulture);
		if (type == typeof(IntVec3))
		{
			var n = e.Value.Trim('(', ')').Split(',').Select(int.Parse).ToArray();
			return new IntVec3(n[0], n[1], n[2]);
		}
		var obj = Activator.CreateInstance(type);
		if (obj is System.Collections.IList list)
		{
			foreach (var li in e.Elements("li")) list.Add(FromXml(li, type.GetGenericArguments()[0]));
			return obj;
		}
		foreach (var child in e.Elements())
		{
			// Only a field whose own type is a Def is resolved by defName after loading. A list of
			// defs is instead built from fresh objects via FromXml, whereas the game resolves each
			// li of such a list to the loaded def of that name.
			var field = type.GetField(child.Name.LocalName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
			if (field == null) Log.Error($"{type.Name} has no field {child.Name}");
			else if (field.FieldType.IsSubclassOf(typeof(Def)))
				crossRefs.Add(() => field.SetValue(obj, DefDatabase.GetNamed(field.FieldType, child.Value) ?? Fail(child.Value)));
			else field.SetValue(obj, FromXml(child, field.FieldType));
		}
		return obj;
	}

	static Def Fail(string defName)
	{
		Log.Error("Could not resolve cross-reference to " + defName);
		return null;
	}

	public static void Run(TextReader script)
	{
		for (string line; (line = script.ReadLine()) != null;)
		{
			var w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) continue;
			try
			{
				Command(w);
			}
			catch (Exception ex)
			{
				Console.WriteLine($"error: {line}: {ex.Message}");
			}
		}
	}

	static T Named<T>(string name) where T : Def => (T)DefDatabase.GetNamed(typeof(T), name) ?? throw new Exception("no " + typeof(T).Name + " " + name);
	static IntVec3 Cell(string[] w, int i) => new(int.Parse(w[i]), 0, int.Parse(w[i + 1]));
	static Thing ThingAt(string[] w, int i) => map.thingGrid.ThingsListAt(Cell(w, i)).FirstOrDefault() ?? throw new Exception("nothing at " + Cell(w, i));
	static Pawn PawnNamed(string name) => map.mapPawns.FirstOrDefault(p => p.name == name) ?? throw new Exception("no pawn " + name);
	static LocalTargetInfo Target(string[] w, int i) => w.Length <= i ? default : map.thingGrid.ThingsListAt(Cell(w, i)).FirstOrDefault() is { } t ? t : Cell(w, i);

	static XElement Scribed(Thing t, XElement node, bool saving)
	{
		Scribe.saving = saving;
		Scribe.node = node;
		t.ExposeData();
		return node;
	}

	static void Command(string[] w)
	{
		switch (w[0])
		{
			case "map":
				map = new Map(int.Parse(w[1]), int.Parse(w[2]));
				break;
			case "terrain":
				var to = w.Length > 4 ? Cell(w, 4) : Cell(w, 2);
				foreach (var c in map.AllCells.Where(c => c.x >= int.Parse(w[2]) && c.z >= int.Parse(w[3]) && c.x <= to.x && c.z <= to.z))
					map.terrainGrid.SetTerrain(c, Named<TerrainDef>(w[1]));
				break;
			case "thing":
				GenSpawn.Spawn(ThingMaker.MakeThing(Named<ThingDef>(w[1])), Cell(w, 2), map);
				break;
			case "pawn":
				var pawn = new Pawn { name = w[1], Faction = w.Contains("guest") ? new Faction() : Faction.OfPlayer };
				if (Array.IndexOf(w, "silver") is > 0 and var i)
				{
					var silver = ThingMaker.MakeThing(ThingDefOf.Silver);
					silver.stackCount = int.Parse(w[i + 1]);
					pawn.inventory.innerContainer.Add(silver);
				}
				GenSpawn.Spawn(pawn, Cell(w, 2), map);
				break;
			case "tick":
				for (var n = int.Parse(w[1]); n > 0; n--) map.mapPawns.ForEach(p => p.Tick());
				break;
			case "job":
				PawnNamed(w[1]).jobs.TryTakeOrderedJob(JobMaker.MakeJob(Named<JobDef>(w[2]), Target(w, 3), Target(w, 5)));
				break;
			case "gizmo":
				Widgets.clickedTexture = "UI/Commands/ButtonNumber" + CultureInfo.InvariantCulture.TextInfo.ToTitleCase(w[1]);
				Find.Selector.SelectedObjects.Clear();
				for (var k = 2; k < w.Length; k += 2) Find.Selector.SelectedObjects.Add(ThingAt(w, k));
				// Like the game's gizmo grid: of gizmos that group together only the first is drawn.
				var drawn = new List<Gizmo>();
				foreach (var g in Find.Selector.SelectedObjects.Cast<Thing>().SelectMany(t => t.GetGizmos()).Where(g => !drawn.Any(d => d.GroupsWith(g))))
				{
					drawn.Add(g);
					g.GizmoOnGUI(default, 200f, default);
				}
				Widgets.clickedTexture = null;
				break;
			case "flick":
				var flick = ThingAt(w, 1).TryGetComp<CompFlickable>();
				flick.SwitchIsOn = !flick.SwitchIsOn;
				break;
			case "ritual":
				Console.WriteLine($"AnyGatherSpot {new RitualObligationTargetWorker_AnyGatherSpot().CanUseTargetInternal(ThingAt(w, 1), null).canUse}"
					+ $" AnyGatherSpotOrAltar {new RitualObligationTargetWorker_AnyGatherSpotOrAltar().CanUseTargetInternal(ThingAt(w, 1), null).canUse}");
				break;
			case "draw":
				var parms = new PawnDrawParms { pawn = PawnNamed(w[1]) };
				Console.WriteLine($"body {new PawnRenderNodeWorker_Apparel_Body().CanDrawNow(null, parms)} head {new PawnRenderNodeWorker_Apparel_Head().CanDrawNow(null, parms)}");
				break;
			case "save":
				new XElement("things", map.listerThings.AllThings.Select(t => Scribed(t, new XElement("li", new XAttribute("def", t.def.defName), new XAttribute("cell", t.Position)), true))).Save(w[1]);
				break;
			case "load":
				foreach (var e in XElement.Load(w[1]).Elements())
					Scribed(map.listerThings.AllThings.First(t => t.def.defName == e.Attribute("def").Value && t.Position.ToString() == e.Attribute("cell").Value), e, false);
				break;
			case "show":
				Show();
				break;
			default:
				throw new Exception("unknown command");
		}
	}

	static void Show()
	{
		for (var z = map.Size.z - 1; z >= 0; z--)
			Console.WriteLine(string.Concat(Enumerable.Range(0, map.Size.x).Select(x => map.terrainGrid.TerrainAt(new IntVec3(x, 0, z)).defName[0])));
		foreach (var t in map.listerThings.AllThings)
			Console.WriteLine($"{t.def.defName} {t.Position} x{t.stackCount} {t.GetInspectString()} {string.Concat(Scribed(t, new XElement("li"), true).Elements())}");
		var seen = new HashSet<IntVec3>();
		foreach (var room in map.AllCells.Where(c => !seen.Contains(c)).Select(c => c.GetRoom(map)).Where(r => r != null))
		{
			seen.UnionWith(room.cells);
			Console.WriteLine($"room {room.cells.First()} {room.cells.Count} cells role {room.Role?.defName ?? "none"}");
		}
		foreach (var p in map.mapPawns)
			Console.WriteLine($"{p.name} {p.Position} job {p.CurJob?.def.defName ?? "none"} {p.CurJob?.targetA} hediffs"
				+ string.Concat(p.health.hediffSet.hediffs.Select(h => $" {h.def.defName} {h.Severity:0.00}")) + " thoughts "
				+ string.Join(",", p.mindState.thoughts.Select(t => t.defName)) + $" silver {p.inventory.innerContainer.Sum(t => t.stackCount)}");
	}
}
