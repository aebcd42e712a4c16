/*
 * Hides headgear while a pawn sits on a pool bench, using the same test as the body apparel patch.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace WelbeVik;

[HarmonyPatch(typeof(PawnRenderNodeWorker_Apparel_Head), nameof(PawnRenderNodeWorker_Apparel_Head.CanDrawNow))]
public static class PawnRenderNodeWorker_Apparel_Head_Patch
{
    public static void Postfix(PawnDrawParms parms, ref bool __result)
    {
        if (__result && PawnRenderNodeWorker_Apparel_Body_Patch.IsSittingOnPoolBench(parms.pawn))
            __result = false;
    }
}
