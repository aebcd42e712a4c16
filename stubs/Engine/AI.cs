// Stand-in for the game's jobs, toils, pathing and reservations: only the members the mod's parts
// call, doing plain work (toils tick, a pawn walks one cell a tick). Not the game.
using System.Runtime.CompilerServices;
using RimWorld;

namespace Verse.AI;

public enum TargetIndex { A, B }
public enum PathEndMode { OnCell, Touch, InteractionCell }
public enum Danger { None, Deadly }
public enum LocomotionUrgency { Walk }
public enum ToilCompleteMode { Instant, PatherArrival, Delay, Never }

public struct LocalTargetInfo
{
	public Thing Thing;
	IntVec3 cell;
	public IntVec3 Cell => Thing?.Position ?? cell;
	public static implicit operator LocalTargetInfo(Thing t) => new() { Thing = t };
	public static implicit operator LocalTargetInfo(IntVec3 c) => new() { cell = c };
	public override string ToString() => Thing?.def.defName ?? cell.ToString();
}

public class Job
{
	public JobDef def;
	public LocalTargetInfo targetA, targetB;
	public List<LocalTargetInfo> targetQueueA;
	public LocomotionUrgency locomotionUrgency;
	public LocalTargetInfo GetTarget(TargetIndex i) => i == TargetIndex.A ? targetA : targetB;
}

public static class JobMaker
{
	public static Job MakeJob(JobDef def, LocalTargetInfo a = default, LocalTargetInfo b = default) => new() { def = def, targetA = a, targetB = b };
}

public class JobQueue : List<Job>
{
	public void EnqueueLast(Job job) => Add(job);
}

public interface IJobEndable
{
	Pawn GetActor();
	void AddEndCondition(Func<bool> failWhen);
}

public class Toil : IJobEndable
{
	public Pawn actor;
	public Action initAction, tickAction;
	public Action<int> tickIntervalAction;
	public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
	public int defaultDuration;
	public Func<SkillDef> activeSkill;
	public List<Action> finishActions = new();
	public List<Func<bool>> failConditions = new();
	public Pawn GetActor() => actor;
	public void AddEndCondition(Func<bool> failWhen) => failConditions.Add(failWhen);
	public void AddFinishAction(Action a) => finishActions.Add(a);
	/// <summary>
	/// No effecter is attached and the effect and target index are ignored, unlike the game, where
	/// this adds an effecter that plays while the toil runs.
	/// </summary>
	public Toil WithEffect(EffecterDef effect, TargetIndex ind) => this;
}

public static class ToilMaker
{
	public static Toil MakeToil(string debugName) => new();
}

public static class Toils_Goto
{
	public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
	{
		var toil = new Toil { defaultCompleteMode = ToilCompleteMode.PatherArrival };
		toil.initAction = () => toil.actor.pather.StartPath(toil.actor.CurJob.GetTarget(ind), peMode);
		return toil;
	}
}

public static class ToilFailConditions
{
	public static T FailOn<T>(this T f, Func<bool> condition) where T : IJobEndable
	{
		f.AddEndCondition(condition);
		return f;
	}

	public static T FailOnDespawnedNullOrForbidden<T>(this T f, TargetIndex ind) where T : IJobEndable =>
		f.FailOn(() => f.GetActor().CurJob.GetTarget(ind).Thing is not { Spawned: true });

	// The stand-in has no fire and no designations, so these conditions never hold.
	public static T FailOnBurningImmobile<T>(this T f, TargetIndex ind) where T : IJobEndable => f;
	public static T FailOnThingHavingDesignation<T>(this T f, TargetIndex ind, DesignationDef def) where T : IJobEndable => f;

	public static T FailOnCannotTouch<T>(this T f, TargetIndex ind, PathEndMode peMode) where T : IJobEndable =>
		f.FailOn(() => !f.GetActor().CanReach(f.GetActor().CurJob.GetTarget(ind), peMode, Danger.Deadly));
}

public abstract class JobDriver : IJobEndable
{
	public Pawn pawn;
	public Job job;
	List<Toil> toils;
	int curToilIndex = -1, ticksInToil;
	readonly List<Func<bool>> failConditions = new();
	Toil CurToil => curToilIndex >= 0 && curToilIndex < toils.Count ? toils[curToilIndex] : null;
	public LocalTargetInfo TargetA => job.targetA;
	public LocalTargetInfo TargetB => job.targetB;
	public Pawn GetActor() => pawn;
	public void AddEndCondition(Func<bool> failWhen) => failConditions.Add(failWhen);
	public virtual bool TryMakePreToilReservations(bool errorOnFailed) => true;
	public abstract IEnumerable<Toil> MakeNewToils();

	public void Start()
	{
		toils = MakeNewToils().ToList();
		toils.ForEach(t => t.actor = pawn);
		ReadyForNextToil();
	}

	public void ReadyForNextToil()
	{
		CurToil?.finishActions.ForEach(a => a());
		curToilIndex++;
		ticksInToil = 0;
		if (CurToil == null)
		{
			pawn.jobs.EndCurrentJob(false);
			return;
		}
		CurToil.initAction?.Invoke();
		if (pawn.jobs.curDriver == this && CurToil.defaultCompleteMode == ToilCompleteMode.Instant) ReadyForNextToil();
	}

	public void Cleanup() => CurToil?.finishActions.ForEach(a => a());

	public void DriverTick()
	{
		var toil = CurToil;
		if (failConditions.Concat(toil.failConditions).Any(c => c()))
		{
			pawn.jobs.EndCurrentJob();
			return;
		}
		toil.tickAction?.Invoke();
		toil.tickIntervalAction?.Invoke(1);
		if (toil.defaultCompleteMode == ToilCompleteMode.Delay && ++ticksInToil >= toil.defaultDuration && pawn.jobs.curDriver == this) ReadyForNextToil();
	}

	public void Notify_PatherArrived()
	{
		if (CurToil?.defaultCompleteMode == ToilCompleteMode.PatherArrival) ReadyForNextToil();
	}
}

public class Pawn_JobTracker(Pawn pawn)
{
	public Job curJob;
	public JobDriver curDriver;
	public JobQueue jobQueue = new();

	public bool StartJob(Job job)
	{
		var driver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
		driver.pawn = pawn;
		driver.job = job;
		if (!driver.TryMakePreToilReservations(false)) return false;
		curJob = job;
		curDriver = driver;
		driver.Start();
		return true;
	}

	/// <summary>Ends the job, running the current toil's finish actions, then starts the next queued job.</summary>
	public void EndCurrentJob(bool cleanup = true)
	{
		if (cleanup) curDriver?.Cleanup();
		pawn.Map.reservationManager.ReleaseAllClaimedBy(pawn);
		pawn.pather.StopDead();
		curJob = null;
		curDriver = null;
		if (jobQueue.Count > 0)
		{
			var next = jobQueue[0];
			jobQueue.RemoveAt(0);
			StartJob(next);
		}
	}

	public void TryTakeOrderedJob(Job job)
	{
		jobQueue.Clear();
		EndCurrentJob();
		StartJob(job);
	}

	/// <summary>An idle pawn takes work (colonists only) from the work givers, then joy from the joy givers.</summary>
	public void JobTrackerTick()
	{
		if (curJob == null)
		{
			var givers = pawn.IsColonist ? DefDatabase.AllDefs<WorkGiverDef>().Select(d => d.Worker).OfType<WorkGiver_Scanner>() : [];
			var work = givers.SelectMany(g => g.PotentialWorkThingsGlobal(pawn).Where(t => g.HasJobOnThing(pawn, t)).Select(t => g.JobOnThing(pawn, t)));
			var joy = DefDatabase.AllDefs<JoyGiverDef>().Select(d => d.Worker.TryGiveJob(pawn));
			if (work.Concat(joy).FirstOrDefault(j => j != null) is { } job) StartJob(job);
		}
		curDriver?.DriverTick();
	}
}

public class Pawn_PathFollower(Pawn pawn)
{
	List<IntVec3> path;
	public bool Moving => path != null;

	public void StartPath(LocalTargetInfo dest, PathEndMode peMode)
	{
		path = PathFinder.FindPath(pawn, dest, peMode);
		if (path == null) pawn.jobs.EndCurrentJob();
	}

	public void StopDead() => path = null;

	public void PatherTick()
	{
		if (path == null) return;
		if (path.Count > 0)
		{
			pawn.Position = path[0];
			path.RemoveAt(0);
		}
		if (path.Count == 0)
		{
			path = null;
			pawn.jobs.curDriver?.Notify_PatherArrived();
		}
	}
}

/// <summary>Breadth-first search over walkable cells to the cells that fit the path end mode.</summary>
public static class PathFinder
{
	public static List<IntVec3> FindPath(Pawn pawn, LocalTargetInfo dest, PathEndMode peMode)
	{
		var map = pawn.Map;
		var goal = peMode == PathEndMode.InteractionCell ? dest.Thing.InteractionCell : dest.Cell;
		bool IsGoal(IntVec3 c) => c == goal || peMode == PathEndMode.Touch && c.DistanceToSquared(goal) <= 2;
		var from = new Dictionary<IntVec3, IntVec3> { [pawn.Position] = pawn.Position };
		var open = new Queue<IntVec3>([pawn.Position]);
		while (open.Count > 0)
		{
			var c = open.Dequeue();
			if (IsGoal(c))
			{
				var path = new List<IntVec3>();
				for (; c != pawn.Position; c = from[c]) path.Insert(0, c);
				return path;
			}
			// Only the four cardinal steps are tried, so a path never cuts a corner diagonally as
			// a game path can.
			foreach (var d in GenAdj.CardinalDirections)
				if ((c + d).Walkable(map) && from.TryAdd(c + d, c)) open.Enqueue(c + d);
		}
		return null;
	}
}

public class ReservationManager
{
	readonly Dictionary<LocalTargetInfo, Pawn> claims = new();
	/// <summary>
	/// A target holds at most one claimant, with no count, layer or stack limit, unlike the game's
	/// reservation manager, which can let several pawns share a target up to a maximum.
	/// </summary>
	public bool CanReserve(Pawn p, LocalTargetInfo t) => !claims.TryGetValue(t, out var o) || o == p;
	public bool Reserve(Pawn p, LocalTargetInfo t) => CanReserve(p, t) && (claims[t] = p) == p;
	public void ReleaseAllClaimedBy(Pawn p)
	{
		foreach (var t in claims.Where(c => c.Value == p).Select(c => c.Key).ToList()) claims.Remove(t);
	}
}

public static class ReservationUtility
{
	public static bool Reserve(this Pawn p, LocalTargetInfo target, Job job, bool errorOnFailed = true)
	{
		if (p.Map.reservationManager.Reserve(p, target)) return true;
		if (errorOnFailed) Log.Error($"{p.name} could not reserve {target}");
		return false;
	}

	/// <summary>
	/// The danger limit is ignored and any path counts, unlike the game, whose reach check passes
	/// the danger limit to its pathing.
	/// </summary>
	public static bool CanReach(this Pawn p, LocalTargetInfo target, PathEndMode peMode, Danger maxDanger) => PathFinder.FindPath(p, target, peMode) != null;

	public static bool CanReserveAndReach(this Pawn p, LocalTargetInfo target, PathEndMode peMode, Danger maxDanger) =>
		p.Map.reservationManager.CanReserve(p, target) && p.CanReach(target, peMode, maxDanger);
}

/// <summary>Each tick the pawn gains the traversed thought of the terrain it stands on.</summary>
public class Pawn_MindState(Pawn pawn)
{
	public Pawn pawn = pawn;
	public List<ThoughtDef> thoughts = new();

	[MethodImpl(MethodImplOptions.NoInlining)]
	public void MindStateTickInterval(int delta)
	{
		var thought = pawn.Position.GetTerrain(pawn.Map).traversedThought;
		if (thought != null && !thoughts.Contains(thought)) thoughts.Add(thought);
	}
}
