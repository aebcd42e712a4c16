// Stand-in for the game's things, pawns, health, save data and UI calls: only the members the mod's
// parts call, doing plain work so their code runs. Not the game.
using System.Xml.Linq;
using System.Globalization;
using RimWorld;
using UnityEngine;
using Verse.AI;

namespace Verse;

public class Thing
{
	public ThingDef def;
	public int stackCount = 1;
	public IntVec3 Position;
	public Map Map;
	public bool Spawned => Map != null;
	public Map MapHeld => Map;
	public IntVec3 InteractionCell => Position + def.interactionCellOffset;
	public virtual void ExposeData() { }
	public virtual IEnumerable<Gizmo> GetGizmos() { yield break; }
	public virtual string GetInspectString() => "";
	public T TryGetComp<T>() where T : ThingComp => (this as ThingWithComps)?.GetComp<T>();
	/// <summary>
	/// Every thing gets the stat's default base value, unlike the game, which works the value out
	/// from the thing's def, quality and modifiers.
	/// </summary>
	public float GetStatValue(StatDef stat) => stat.defaultBaseValue;
	/// <summary>
	/// The region type is ignored and the room is always flood-filled from the thing's cell.
	/// </summary>
	public Room GetRoom(RegionType type) => Position.GetRoom(Map);
}

public class ThingWithComps : Thing
{
	public List<ThingComp> comps = new();
	public T GetComp<T>() where T : ThingComp => comps.OfType<T>().FirstOrDefault();
	public override void ExposeData() => comps.ForEach(c => c.PostExposeData());
	public override string GetInspectString() => string.Join("\n", comps.Select(c => c.CompInspectStringExtra()).Where(s => s != null));
}

public class Building : ThingWithComps { }

public static class ThingMaker
{
	public static Thing MakeThing(ThingDef def)
	{
		var t = (Thing)Activator.CreateInstance(def.thingClass);
		t.def = def;
		if (t is ThingWithComps twc)
			foreach (var p in def.comps)
			{
				var c = (ThingComp)Activator.CreateInstance(p.compClass);
				c.parent = twc;
				c.props = p;
				twc.comps.Add(c);
			}
		return t;
	}
}

public static class GenSpawn
{
	public static Thing Spawn(Thing t, IntVec3 c, Map map)
	{
		t.Position = c;
		t.Map = map;
		if (t is Pawn p) map.mapPawns.Add(p);
		else map.listerThings.AllThings.Add(t);
		return t;
	}
}

public enum ThingPlaceMode { Direct }

public class ThingOwner : List<Thing>
{
	public bool TryDrop(Thing t, IntVec3 c, Map map, ThingPlaceMode mode, int count, out Thing result)
	{
		result = t;
		if (count < t.stackCount)
		{
			t.stackCount -= count;
			result = ThingMaker.MakeThing(t.def);
			result.stackCount = count;
		}
		else Remove(t);
		GenSpawn.Spawn(result, c, map);
		return true;
	}
}

public class Pawn : ThingWithComps
{
	public string name;
	public Faction Faction = Faction.OfPlayer;
	public Pawn_JobTracker jobs;
	public Pawn_PathFollower pather;
	public Pawn_HealthTracker health;
	public Pawn_MindState mindState;
	public Pawn_InventoryTracker inventory = new();
	public Pawn_SkillTracker skills = new();
	public Job CurJob => jobs.curJob;
	public bool IsColonist => Faction == Faction.OfPlayer;

	public Pawn()
	{
		jobs = new(this);
		pather = new(this);
		health = new(this);
		mindState = new(this);
	}

	public void Tick()
	{
		health.HealthTick();
		pather.PatherTick();
		jobs.JobTrackerTick();
		mindState.MindStateTickInterval(1);
	}
}

public class Pawn_InventoryTracker { public ThingOwner innerContainer = new(); }

public class Pawn_SkillTracker
{
	public float xp;
	/// <summary>
	/// Every skill adds to one shared total, taken at face value, unlike the game, which keeps
	/// experience per skill and scales what is learned.
	/// </summary>
	public void Learn(SkillDef skill, float amount) => xp += amount;
}

public class Pawn_HealthTracker(Pawn pawn)
{
	public HediffSet hediffSet = new();

	public Hediff AddHediff(HediffDef def)
	{
		var h = new Hediff { def = def, pawn = pawn, Severity = def.initialSeverity };
		foreach (var p in def.comps)
		{
			var c = (HediffComp)Activator.CreateInstance(p.compClass);
			c.parent = h;
			c.props = p;
			h.comps.Add(c);
			c.CompPostMake();
		}
		hediffSet.hediffs.Add(h);
		return h;
	}

	public Hediff GetOrAddHediff(HediffDef def) => hediffSet.GetFirstHediffOfDef(def) ?? AddHediff(def);

	public void HealthTick()
	{
		foreach (var h in hediffSet.hediffs) h.comps.ForEach(c => c.CompPostTick());
		hediffSet.hediffs.RemoveAll(h => h.comps.Any(c => c.CompShouldRemove));
	}
}

public class HediffSet
{
	public List<Hediff> hediffs = new();
	public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(h => h.def == def);
}

public class Hediff
{
	public HediffDef def;
	public Pawn pawn;
	public List<HediffComp> comps = new();
	public float Severity { get; set; }
	public T TryGetComp<T>() where T : HediffComp => comps.OfType<T>().FirstOrDefault();
}

public class HediffCompProperties { public Type compClass; }

public class HediffComp
{
	public Hediff parent;
	public HediffCompProperties props;
	public virtual void CompPostMake() { }
	public virtual void CompPostTick() { }
	public virtual bool CompShouldRemove => false;
}

public class HediffCompProperties_Disappears : HediffCompProperties
{
	public int disappearsAfterTicks;
	public HediffCompProperties_Disappears() => compClass = typeof(HediffComp_Disappears);
}

public class HediffComp_Disappears : HediffComp
{
	public int ticksToDisappear;
	public override void CompPostMake() => ticksToDisappear = ((HediffCompProperties_Disappears)props).disappearsAfterTicks;
	public override void CompPostTick() => ticksToDisappear--;
	public override bool CompShouldRemove => ticksToDisappear <= 0;
}

/// <summary>Saving writes each looked-up value into node; loading reads it back.</summary>
public static class Scribe
{
	public static bool saving;
	public static XElement node;
}

public static class Scribe_Values
{
	public static void Look<T>(ref T value, string label, T defaultValue = default)
	{
		if (Scribe.saving)
		{
			if (!Equals(value, defaultValue)) Scribe.node.Add(new XElement(label, value));
			return;
		}
		var e = Scribe.node.Element(label);
		value = e == null ? defaultValue : (T)Convert.ChangeType(e.Value, typeof(T), CultureInfo.InvariantCulture);
	}
}

public abstract class Gizmo
{
	public float order;
	public virtual float GetWidth(float maxWidth) => 75f;
	public virtual bool GroupsWith(Gizmo other) => false;
	public abstract GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms);
}

/// <summary>The things the user has selected; the host sets them.</summary>
public class Selector
{
	public List<object> SelectedObjects { get; } = [];
}

public static class Find
{
	public static Selector Selector { get; } = new();
}

public enum GizmoState { Clear, Interacted }

public record struct GizmoResult(GizmoState State);

public struct GizmoRenderParms { }

public enum GameFont { Tiny, Small }

public static class Text
{
	public static GameFont Font;
	public static TextAnchor Anchor;
	/// <summary>
	/// Width is a fixed 7 per character and height is always 20, whatever the current font, unlike
	/// the game, which measures the text in that font.
	/// </summary>
	public static Vector2 CalcSize(string text) => new(text.Length * 7f, 20f);
}

/// <summary>Draws nothing; ButtonImage answers true for the button texture the host was told to click.</summary>
public static class Widgets
{
	public static string clickedTexture;
	public static void DrawWindowBackground(Rect r) { }
	public static void Label(Rect r, string text) { }
	public static bool ButtonImage(Rect r, Texture2D tex, Color color) => tex != null && tex.name == clickedTexture;
}

public static class GenUI
{
	public static Rect LeftPartPixels(this Rect r, float w) => r with { width = w };
	public static Rect RightPartPixels(this Rect r, float w) => r with { x = r.x + r.width - w, width = w };
	public static Rect ContractedBy(this Rect r, float m) => new(r.x + m, r.y + m, r.width - 2 * m, r.height - 2 * m);
	public static void AbsorbClicksInRect(Rect r) { }
}

public static class ContentFinder<T> where T : class
{
	public static T Get(string path, bool reportFailure = true)
	{
		// A texture is found only as a .png file on disk under a running mod's Textures folder,
		// unlike the game, which looks it up among content it has already loaded.
		if (LoadedModManager.RunningMods.Any(m => File.Exists(Path.Combine(m.RootDir, "Textures", path + ".png"))))
			return new Texture2D { name = path } as T;
		if (reportFailure) Log.Error("Could not load " + path);
		return null;
	}
}
