/*
 * Rewrites the mind state tick so a terrain's traversed thought can be swapped for a pool mood
 * when the pawn is in a pool room.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace WelbeVik
{
    [HarmonyPatch(typeof(Pawn_MindState), "MindStateTickInterval")]
    public static class Pawn_MindState_MindStateTick_Patch
    {
        public static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var pawnField = AccessTools.Field(typeof(Pawn_MindState), "pawn");
            var traversedThoughtField = AccessTools.Field(typeof(TerrainDef), "traversedThought");
            var helper = AccessTools.Method(typeof(Pawn_MindState_MindStateTick_Patch), nameof(ModifyThought));
            foreach (var inst in instructions)
            {
                yield return inst;
                // After each load of TerrainDef.traversedThought the thought is still on the
                // stack. Pushing the pawn and calling ModifyThought(thought, pawn) replaces it
                // with the returned thought, so the parameter order must stay thought first.
                if (inst.opcode == OpCodes.Ldfld && inst.operand == (object)traversedThoughtField)
                {
                    yield return new CodeInstruction(OpCodes.Ldarg_0);
                    yield return new CodeInstruction(OpCodes.Ldfld, pawnField);
                    yield return new CodeInstruction(OpCodes.Call, helper);
                }
            }
        }

        private static ThoughtDef ModifyThought(ThoughtDef originalThought, Pawn pawn)
        {
            if (originalThought == GM_DefOf.HotSpring)
            {
                var room = pawn.GetRoom(RegionType.Set_All);
                // Only the HotSpring thought inside a room with a private or public pool role is
                // replaced; every other thought passes through unchanged.
                if (room != null && (room.Role == GM_DefOf.GM_PrivatePool || room.Role == GM_DefOf.GM_PublicPool))
                {
                    return GM_DefOf.GM_HotSpringMood;
                }
            }

            return originalThought;
        }
    }
}
