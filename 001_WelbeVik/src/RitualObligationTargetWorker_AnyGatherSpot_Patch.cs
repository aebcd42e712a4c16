/*
 * Keeps pool social spots from serving as ritual targets for both gather-spot ritual workers.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace WelbeVik
{
    [HarmonyPatch]
    public static class RitualObligationTargetWorker_AnyGatherSpot_Patch
    {
        public static IEnumerable<MethodBase> TargetMethods()
        {
            // The same prefix runs before CanUseTargetInternal on both workers.
            yield return AccessTools.Method(typeof(RitualObligationTargetWorker_AnyGatherSpot),
                "CanUseTargetInternal");
            yield return AccessTools.Method(typeof(RitualObligationTargetWorker_AnyGatherSpotOrAltar),
                "CanUseTargetInternal");
        }

        public static bool Prefix(TargetInfo target, ref RitualTargetUseReport __result)
        {
            if (target.HasThing && target.Thing.TryGetComp<CompPoolSocialSpot>() != null)
            {
                // False converts to a report that rejects the target, and returning false skips
                // the original check; other targets go on to the original unchanged.
                __result = false;
                return false;
            }

            return true;
        }
    }
}
