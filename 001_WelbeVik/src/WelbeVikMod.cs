/*
 * On mod load, applies every Harmony patch class in this assembly.
 */
using HarmonyLib;
using Verse;

namespace WelbeVik;

public class WelbeVikMod : Mod
{
    public WelbeVikMod(ModContentPack pack) : base(pack)
    {
        var harmony = new Harmony(GetType().Name);
        harmony.PatchAll();
    }
}
