// Stand-in for the game's Verse namespace (defs, things, maps, rooms, health, save data, UI calls):
// only the members the mod's parts call, doing plain work so their code runs. Not the game.
using System.Xml.Linq;
using System.Globalization;
using System.Runtime.CompilerServices;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse;

[AttributeUsage(AttributeTargets.Class)] public class DefOf : Attribute { }
[AttributeUsage(AttributeTargets.Class)] public class StaticConstructorOnStartup : Attribute { }
[AttributeUsage(AttributeTargets.Field)] public class MayRequireAttribute(string modId) : Attribute { public string modId = modId; }

public static class DefOfHelper
{
	public static void EnsureInitializedInCtor(Type t) { }
}

public class Def
{
	public string defName, label;
	public List<DefModExtension> modExtensions;
	public T GetModExtension<T>() where T : DefModExtension => modExtensions?.OfType<T>().FirstOrDefault();
}

public class DefModExtension { }

public static class DefDatabase
{
	public static readonly Dictionary<(Type, string), Def> defs = new();
	/// <summary>
	/// A missing name gives null here with no error logged, unlike the game, which by default logs
	/// an error when a def is not found.
	/// </summary>
	public static Def GetNamed(Type t, string name) => defs.GetValueOrDefault((t, name));
	public static IEnumerable<T> AllDefs<T>() => defs.Values.OfType<T>();
}

public enum Traversability { Standable, Impassable }

public class ThingDef : Def
{
	public Type thingClass = typeof(Building);
	public List<CompProperties> comps = new();
	public Traversability passability;
	public IntVec3 interactionCellOffset;
	public GraphicData graphicData;
}

public class GraphicData { public string texPath, graphicClass; }

public class TerrainDef : Def
{
	public bool natural, isWater;
	public float toxicBuildupFactor;
	public ThoughtDef traversedThought;
	public string texturePath;
	public bool IsWater => isWater;
}

public class JobDef : Def
{
	public Type driverClass;
	public int joyDuration = 4000;
}

public class HediffDef : Def
{
	public float initialSeverity = 0.5f;
	public List<HediffCompProperties> comps = new();
}

public class CompProperties { public Type compClass; }

public class ThingComp
{
	public ThingWithComps parent;
	public CompProperties props;
	public virtual void PostExposeData() { }
	public virtual string CompInspectStringExtra() => null;
}

public class ModContentPack { public string RootDir, PackageId; }

public abstract class Mod(ModContentPack content) { public ModContentPack Content = content; }

public static class LoadedModManager { public static readonly List<ModContentPack> RunningMods = new(); }

public static class ModsConfig
{
	public static bool IsActive(string id) => LoadedModManager.RunningMods.Any(m => m.PackageId.Equals(id, StringComparison.OrdinalIgnoreCase));
}

public static class Log
{
	public static void Error(string text) => Console.WriteLine("Error: " + text);
}

public static class LanguageDatabase { public static readonly Dictionary<string, string> keyed = new(); }

public static class GenText
{
	public static string Translate(this string key) => LanguageDatabase.keyed.GetValueOrDefault(key, key);
	public static string ToStringPercent(this float f, string format) => (f * 100f).ToString(format, CultureInfo.InvariantCulture) + "%";
	public static string ToStringMoney(this int i, string format) => "$" + i.ToString(format, CultureInfo.InvariantCulture);
}

public static class GenCollection
{
	static readonly Random rand = new(1);
	/// <summary>
	/// The generator is seeded with 1, so picks repeat the same way on every run, unlike the game's
	/// random source; an empty sequence gives no element.
	/// </summary>
	public static T RandomElement<T>(this IEnumerable<T> e) { var l = e.ToList(); return l[rand.Next(l.Count)]; }
}

public record struct IntVec2(int x, int z);

public struct Rot4 { public static Rot4 North => default; }

public record struct IntVec3(int x, int y, int z)
{
	public static IntVec3 North => new(0, 0, 1);
	public static IntVec3 South => new(0, 0, -1);
	public static IntVec3 East => new(1, 0, 0);
	public static IntVec3 West => new(-1, 0, 0);
	/// <summary>
	/// The y parts are dropped and the sum always has y 0, unlike the game, which adds all three
	/// parts.
	/// </summary>
	public static IntVec3 operator +(IntVec3 a, IntVec3 b) => new(a.x + b.x, 0, a.z + b.z);
	public int DistanceToSquared(IntVec3 o) => (x - o.x) * (x - o.x) + (z - o.z) * (z - o.z);
	public bool InBounds(Map map) => x >= 0 && z >= 0 && x < map.Size.x && z < map.Size.z;
	public TerrainDef GetTerrain(Map map) => map.terrainGrid.TerrainAt(this);
	public Building GetEdifice(Map map) => map.thingGrid.ThingsListAt(this).OfType<Building>().FirstOrDefault();
	public bool Walkable(Map map) => InBounds(map) && GetEdifice(map)?.def.passability != Traversability.Impassable;
	/// <summary>
	/// Here a cell is standable exactly when it is walkable, unlike the game, where a walkable cell
	/// can still hold something a pawn may pass but not stand on.
	/// </summary>
	public bool Standable(Map map) => Walkable(map);
	/// <summary>
	/// No cell is ever fogged here, unlike the game, which reads the map's fog grid.
	/// </summary>
	public bool Fogged(Map map) => false;
	public override string ToString() => $"({x}, {z})";

	/// <summary>Flood fill through walkable cells; a room that reaches the map edge is outdoors.</summary>
	public Room GetRoom(Map map)
	{
		if (!Walkable(map)) return null;
		var room = new Room { Map = map };
		var open = new Queue<IntVec3>([this]);
		room.cells.Add(this);
		while (open.Count > 0)
		{
			var c = open.Dequeue();
			foreach (var d in GenAdj.CardinalDirections)
			{
				var n = c + d;
				if (!n.InBounds(map)) room.TouchesMapEdge = true;
				else if (n.Walkable(map) && room.cells.Add(n)) open.Enqueue(n);
			}
		}
		return room;
	}
}

public enum RegionType { Set_All }

public class Room
{
	public Map Map;
	public readonly HashSet<IntVec3> cells = new();
	public bool TouchesMapEdge;
	public IEnumerable<IntVec3> Cells => cells;
	public IEnumerable<T> ContainedThings<T>() where T : Thing => Map.listerThings.AllThings.OfType<T>().Where(t => cells.Contains(t.Position));

	public RoomRoleDef Role => TouchesMapEdge ? null : DefDatabase.AllDefs<RoomRoleDef>()
		.Select(r => (r, score: r.Worker.GetScore(this))).Where(p => p.score > 0f).MaxBy(p => p.score).r;
}

public static class GenAdj
{
	public static readonly IntVec3[] CardinalDirections = [IntVec3.North, IntVec3.East, IntVec3.South, IntVec3.West];
	/// <summary>
	/// Rotation and size are ignored, so only the four cells beside the single cell are given,
	/// unlike the game, which walks the edge of the whole footprint.
	/// </summary>
	public static IEnumerable<IntVec3> CellsAdjacentCardinal(IntVec3 c, Rot4 rot, IntVec2 size) => CardinalDirections.Select(d => c + d);
}

public static class GenRadial
{
	public static IEnumerable<IntVec3> RadialCellsAround(IntVec3 c, float radius, bool useCenter)
	{
		var r = (int)radius;
		return from dx in Enumerable.Range(-r, 2 * r + 1)
			from dz in Enumerable.Range(-r, 2 * r + 1)
			let d = dx * dx + dz * dz
			where d <= radius * radius && (useCenter || d > 0)
			orderby d
			select c + new IntVec3(dx, 0, dz);
	}
}

public class Map
{
	public IntVec3 Size;
	public TerrainGrid terrainGrid;
	public ThingGrid thingGrid;
	public ListerThings listerThings = new();
	public ReservationManager reservationManager = new();
	public List<Pawn> mapPawns = new();

	public Map(int w, int h)
	{
		Size = new IntVec3(w, 0, h);
		terrainGrid = new TerrainGrid(this);
		thingGrid = new ThingGrid(this);
	}

	public IEnumerable<IntVec3> AllCells => from z in Enumerable.Range(0, Size.z) from x in Enumerable.Range(0, Size.x) select new IntVec3(x, 0, z);
}

public class TerrainGrid(Map map)
{
	readonly TerrainDef[] grid = new TerrainDef[map.Size.x * map.Size.z];
	public TerrainDef TerrainAt(IntVec3 c) => grid[c.z * map.Size.x + c.x] ?? TerrainDefOf.Soil;
	/// <summary>
	/// The base terrain is the same as the top terrain here, unlike the game, which keeps the
	/// terrain under a built floor apart.
	/// </summary>
	public TerrainDef BaseTerrainAt(IntVec3 c) => TerrainAt(c);
	public void SetTerrain(IntVec3 c, TerrainDef def) => grid[c.z * map.Size.x + c.x] = def;
}

public class ThingGrid(Map map)
{
	public List<Thing> ThingsListAt(IntVec3 c) => map.listerThings.AllThings.Where(t => t.Position == c).ToList();
}

public class ListerThings
{
	public readonly List<Thing> AllThings = new();
	public IEnumerable<Thing> ThingsOfDef(ThingDef def) => AllThings.Where(t => t.def == def);
}
