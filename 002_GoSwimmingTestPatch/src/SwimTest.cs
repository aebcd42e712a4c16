/*
 * Runs after the swimming job driver's pose check: reads settings from the job's definition and,
 * when the pawn stands on the configured terrain, gives it the configured condition with a fresh
 * countdown; a startup hook applies the patch.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace GoSwimmingTestPatch
{
    [HarmonyPatch(typeof(JobDriver_GoSwimming))]
    [HarmonyPatch("CheckForSwimmingPose")]
    public class JobDriver_GoSwimming_HotSpringPatch {
        public static void Postfix(JobDriver_GoSwimming __instance)
        {
            if(__instance.pawn == null) return;
            // Jobs without this extension are left unchanged.
            var ext = __instance.job.def.GetModExtension<DefModExtension_GoSwimmingHotSpring>() ;
            if (ext != null && __instance.pawn.Position.GetTerrain(__instance.pawn.MapHeld) == ext.terrainDef)
            {
                var hediff = __instance.pawn.health.GetOrAddHediff(ext.hediffDef);
                if (hediff.TryGetComp<HediffComp_Disappears>() != null) {
                    // Each matching check overwrites the countdown, resetting it to the full
                    // duration rather than adding to it.
                    hediff.TryGetComp<HediffComp_Disappears>().ticksToDisappear = ext.duration;
                }
            }
        }
    }

    public class DefModExtension_GoSwimmingHotSpring : DefModExtension {
        public TerrainDef terrainDef;

        public HediffDef hediffDef;

        /// <summary>
        /// In ticks; used when the definition gives no value.
        /// </summary>
        public int duration = 2500;
    }


    [StaticConstructorOnStartup]
    public static class StartPatch {
        static StartPatch() {
            var harmony = new Harmony("ExampleModder.Swimming");
            // Applies every Harmony-attributed class in this assembly, including the postfix
            // above.
            harmony.PatchAll();
        }
    }
}
