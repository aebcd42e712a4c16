/*
 * Bench sitting that grants the rejuvenation hediff when a hot spring cell touches the pawn's
 * cell, and strengthens the hediff when sitting ends.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace WelbeVik;

public class JobDriver_SitOnPoolBench : JobDriver_SitFacingBuilding
{
    public override void ModifyPlayToil(Toil toil)
    {
        // This assignment replaces any tickAction the toil already had.
        toil.tickAction = delegate
        {
            var map = pawn.Map;
            // Checks the four cardinal neighbours of the pawn's cell, using the top terrain.
            var adjCells = GenAdj.CellsAdjacentCardinal(pawn.Position, Rot4.North, new IntVec2(1, 1));
            var foundHotSpring = false;
            foreach (var cell in adjCells)
            {
                if (!cell.InBounds(map)) continue;
                var terrain = cell.GetTerrain(map);
                if (terrain != TerrainDefOf.HotSpring) continue;
                foundHotSpring = true;
                break;
            }

            if (foundHotSpring && pawn.health.hediffSet.GetFirstHediffOfDef(GM_DefOf.GM_Rejuvenation) == null)
            {
                pawn.health.AddHediff(GM_DefOf.GM_Rejuvenation);
            }
        };
        toil.AddFinishAction(delegate
        {
            var hediff = pawn.health.hediffSet.GetFirstHediffOfDef(GM_DefOf.GM_Rejuvenation);
            if (hediff != null)
            {
                // Adds 0.2 severity to any rejuvenation hediff present at the end, even one left
                // from an earlier sit.
                hediff.Severity += 0.2f;
            }
        });
    }
}
