/*
 * Takes a guest to the pool marker, collects the entry fee there, then queues a swim job toward
 * the cell stored as target B.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace WelbeVik;

public class JobDriver_PayAndSwim : JobDriver
{
    private Building_PoolMarker Marker => job.targetA.Thing as Building_PoolMarker;

    public override bool TryMakePreToilReservations(bool errorOnFailed)
    {
        return pawn.Reserve(job.targetA, job, errorOnFailed: errorOnFailed);
    }

    public override IEnumerable<Toil> MakeNewToils()
    {
        this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
        yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);
        var toil = new Toil();
        toil.initAction = delegate
        {
            // Payment comes before the path search, so if no swim path is found the fee stays paid
            // and nothing is queued.
            Marker.ReceivePayment(pawn, Marker.Position);
            if (SwimPathFinder.TryFindSwimPath(pawn, TargetB.Cell, out var path))
            {
                // Built like the joy giver's job: the first path cell is the target and the rest
                // go in targetQueueA.
                var swimJob = JobMaker.MakeJob(JobDefOf.GoSwimming, path[0]);
                swimJob.targetQueueA = new List<LocalTargetInfo>();
                for (var i = 1; i < path.Count; i++)
                {
                    swimJob.targetQueueA.Add(path[i]);
                }

                swimJob.locomotionUrgency = LocomotionUrgency.Walk;
                pawn.jobs.jobQueue.EnqueueLast(swimJob);
            }
        };
        yield return toil;
    }
}
