/*
 * Hides body apparel on a pawn sitting on a pool bench; the head apparel patch shares the same
 * check.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace WelbeVik;

[HarmonyPatch(typeof(PawnRenderNodeWorker_Apparel_Body), nameof(PawnRenderNodeWorker_Apparel_Body.CanDrawNow))]
public static class PawnRenderNodeWorker_Apparel_Body_Patch
{
    public static void Postfix(PawnDrawParms parms, ref bool __result)
    {
        // Only turns a true result false, never the reverse.
        if (__result && IsSittingOnPoolBench(parms.pawn)) __result = false;
    }

    public static bool IsSittingOnPoolBench(Pawn pawn)
    {
        if (!pawn.Spawned || pawn.pather.Moving)
        {
            return false;
        }

        if (pawn.CurJob == null || pawn.CurJob.def != GM_DefOf.GM_SitOnPoolBench)
        {
            return false;
        }

        // Requires a pool bench on the pawn's own cell, not just the sit job.
        return pawn.Map.thingGrid.ThingsListAt(pawn.Position).Any(b => b.def == GM_DefOf.GM_PoolBench);
    }
}
