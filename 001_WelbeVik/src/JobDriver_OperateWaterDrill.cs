/*
 * Walks a colonist to the water drill's interaction cell and feeds drill work to CompWaterDrill on
 * each tick interval.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace WelbeVik;

public class JobDriver_OperateWaterDrill : JobDriver
{
    public override bool TryMakePreToilReservations(bool errorOnFailed)
    {
        return pawn.Reserve(job.targetA, job, errorOnFailed: errorOnFailed);
    }

    public override IEnumerable<Toil> MakeNewToils()
    {
        this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
        this.FailOnBurningImmobile(TargetIndex.A);
        this.FailOnThingHavingDesignation(TargetIndex.A, DesignationDefOf.Uninstall);
        // The job fails once CanDrillNow is false: the drill is switched off or no cell is left to
        // convert.
        this.FailOn(() => !job.targetA.Thing.TryGetComp<CompWaterDrill>().CanDrillNow());
        yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.InteractionCell);
        var work = ToilMaker.MakeToil("MakeNewToils");
        work.tickIntervalAction = delegate(int delta)
        {
            var actor = work.actor;
            ((Building)actor.CurJob.targetA.Thing).GetComp<CompWaterDrill>().DrillWorkDone(actor, delta);
            // Mining experience grows with ticks at 0.065 per tick, for example 6.5 over 100
            // ticks.
            actor.skills?.Learn(SkillDefOf.Mining, 0.065f * delta);
        };
        // The work toil never ends by itself; only the fail conditions or an interruption stop it.
        work.defaultCompleteMode = ToilCompleteMode.Never;
        work.WithEffect(EffecterDefOf.Drill, TargetIndex.A);
        work.FailOnCannotTouch(TargetIndex.A, PathEndMode.InteractionCell);
        work.FailOnDespawnedNullOrForbidden(TargetIndex.A);
        work.activeSkill = () => SkillDefOf.Mining;
        yield return work;
    }
}
