/*
 * Sends a pawn to sit on the nearest pool bench it can reserve and reach; the pawn sits on the
 * bench's own cell.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace WelbeVik;

public class JoyGiver_SitOnPoolBench : JoyGiver
{
	public override Job TryGiveJob(Pawn pawn)
	{
		var bench = pawn.Map.listerThings.ThingsOfDef(GM_DefOf.GM_PoolBench)
			.Where(b => pawn.CanReserveAndReach(b, PathEndMode.OnCell, Danger.None))
			.MinBy(b => b.Position.DistanceToSquared(pawn.Position));
		return bench == null ? null : JobMaker.MakeJob(def.jobDef, bench);
	}
}
