/*
 * Gives colonists the operate-drill job on a spawned water drill that can drill now and that the
 * pawn can reserve and reach.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace WelbeVik;

public class WorkGiver_OperateWaterDrill : WorkGiver_Scanner
{
	public override IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn)
	{
		return pawn.Map.listerThings.ThingsOfDef(GM_DefOf.GM_WaterDrill);
	}

	public override bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false)
	{
		return t.Spawned && t.TryGetComp<CompWaterDrill>().CanDrillNow() &&
		       pawn.CanReserveAndReach(t, PathEndMode.InteractionCell, Danger.None);
	}

	public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
	{
		return JobMaker.MakeJob(GM_DefOf.GM_OperateWaterDrill, t);
	}
}
