// Stand-in for the game's RimWorld namespace: the vanilla defs, DefOf classes, givers, swimming,
// render workers and ritual target workers the mod's parts call or patch. Not the game.
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;

namespace RimWorld;

public class ThoughtDef : Def { }
public class SkillDef : Def { }
public class EffecterDef : Def { }
public class DesignationDef : Def { }
public class StatDef : Def { public float defaultBaseValue = 1f; }

public class Faction { public static readonly Faction OfPlayer = new(); }

public class RoomRoleDef : Def
{
	public Type workerClass;
	RoomRoleWorker worker;
	public RoomRoleWorker Worker => worker ??= (RoomRoleWorker)Activator.CreateInstance(workerClass);
}

public abstract class RoomRoleWorker { public abstract float GetScore(Room room); }

public class WorkGiverDef : Def
{
	public Type giverClass;
	WorkGiver worker;
	public WorkGiver Worker => worker ??= (WorkGiver)Activator.CreateInstance(giverClass);
}

public abstract class WorkGiver { }

public abstract class WorkGiver_Scanner : WorkGiver
{
	public abstract IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn);
	public abstract bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false);
	public abstract Job JobOnThing(Pawn pawn, Thing t, bool forced = false);
}

public class JoyGiverDef : Def
{
	public Type giverClass;
	public JobDef jobDef;
	JoyGiver worker;
	public JoyGiver Worker
	{
		get
		{
			worker ??= (JoyGiver)Activator.CreateInstance(giverClass);
			worker.def = this;
			return worker;
		}
	}
}

public abstract class JoyGiver
{
	public JoyGiverDef def;
	public abstract Job TryGiveJob(Pawn pawn);
}

[DefOf] public static class ThingDefOf { public static ThingDef Silver; }
[DefOf] public static class TerrainDefOf { public static TerrainDef Soil, HotSpring; }
[DefOf] public static class StatDefOf { public static StatDef DeepDrillingSpeed; }
[DefOf] public static class SkillDefOf { public static SkillDef Mining; }
[DefOf] public static class EffecterDefOf { public static EffecterDef Drill; }
[DefOf] public static class DesignationDefOf { public static DesignationDef Uninstall; }
[DefOf] public static class JobDefOf { public static JobDef GoSwimming; }

public static class ModLister
{
	/// <summary>The Odyssey DLC purchase check: the stand-in has no DLC, so it always answers false.</summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	public static bool CheckOdyssey(string feature) => false;
}

public static class PawnUtility
{
	/// <summary>
	/// The cell is never reported as dangerous in this stub, unlike the game, which checks the cell
	/// for known dangers.
	/// </summary>
	public static bool KnownDangerAt(IntVec3 c, Map map, Pawn forPawn) => false;
	/// <summary>
	/// A pawn never counts as about to need food, rest or the like in this stub, unlike the game,
	/// which checks the pawn's needs against the threshold.
	/// </summary>
	public static bool WillSoonHaveBasicNeed(this Pawn p, float thresholdOffset) => false;
}

public static class SwimPathFinder
{
	/// <summary>A swim path is the target water cell itself, when the pawn can reach it.</summary>
	public static bool TryFindSwimPath(Pawn pawn, IntVec3 target, out List<IntVec3> path)
	{
		path = [target];
		return target.GetTerrain(pawn.Map).IsWater && pawn.CanReach(target, PathEndMode.OnCell, Danger.Deadly);
	}
}

/// <summary>Sends the pawn swimming in the nearest reachable water.</summary>
public class JoyGiver_GoSwimming : JoyGiver
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override Job TryGiveJob(Pawn pawn)
	{
		foreach (var c in pawn.Map.AllCells.OrderBy(c => c.DistanceToSquared(pawn.Position)))
			if (c.GetTerrain(pawn.Map).IsWater && SwimPathFinder.TryFindSwimPath(pawn, c, out var path))
				return JobMaker.MakeJob(def.jobDef, path[0]);
		return null;
	}
}

/// <summary>Walks to target A and swims there, checking the swimming pose each tick.</summary>
public class JobDriver_GoSwimming : JobDriver
{
	public override IEnumerable<Toil> MakeNewToils()
	{
		var go = Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.OnCell);
		go.tickAction = CheckForSwimmingPose;
		yield return go;
		yield return new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = job.def.joyDuration, tickAction = CheckForSwimmingPose };
	}

	// Drawing is not rebuilt: the pose itself has nothing to change here.
	[MethodImpl(MethodImplOptions.NoInlining)]
	protected void CheckForSwimmingPose() { }
}

/// <summary>Walks onto target A's cell and plays there for the job's joy duration.</summary>
public class JobDriver_SitFacingBuilding : JobDriver
{
	public override bool TryMakePreToilReservations(bool errorOnFailed) => pawn.Reserve(job.targetA, job, errorOnFailed: errorOnFailed);

	public override IEnumerable<Toil> MakeNewToils()
	{
		yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.OnCell);
		var play = new Toil { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = job.def.joyDuration };
		ModifyPlayToil(play);
		yield return play;
	}

	public virtual void ModifyPlayToil(Toil toil) { }
}

public class CompGatherSpot : ThingComp { }

public class CompFlickable : ThingComp { public bool SwitchIsOn = true; }

public class PawnRenderNode { }

public struct PawnDrawParms { public Pawn pawn; }

public class PawnRenderNodeWorker
{
	public virtual bool CanDrawNow(PawnRenderNode node, PawnDrawParms parms) => true;
}

public class PawnRenderNodeWorker_Apparel_Body : PawnRenderNodeWorker
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool CanDrawNow(PawnRenderNode node, PawnDrawParms parms) => true;
}

public class PawnRenderNodeWorker_Apparel_Head : PawnRenderNodeWorker
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override bool CanDrawNow(PawnRenderNode node, PawnDrawParms parms) => true;
}

public class RitualObligation { }

public record struct RitualTargetUseReport(bool canUse)
{
	public static implicit operator RitualTargetUseReport(bool canUse) => new(canUse);
}

public struct TargetInfo
{
	public Thing Thing;
	public bool HasThing => Thing != null;
	public static implicit operator TargetInfo(Thing t) => new() { Thing = t };
}

/// <summary>Accepts any thing that is a gather spot.</summary>
public class RitualObligationTargetWorker_AnyGatherSpot
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public virtual RitualTargetUseReport CanUseTargetInternal(TargetInfo target, RitualObligation obligation) =>
		target.HasThing && target.Thing.TryGetComp<CompGatherSpot>() != null;
}

public class RitualObligationTargetWorker_AnyGatherSpotOrAltar : RitualObligationTargetWorker_AnyGatherSpot
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	public override RitualTargetUseReport CanUseTargetInternal(TargetInfo target, RitualObligation obligation) =>
		base.CanUseTargetInternal(target, obligation);
}
