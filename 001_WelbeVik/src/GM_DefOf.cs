/*
 * Holds the defs the add-on looks up by field name, filled in by RimWorld's DefOf loading. Fields
 * marked MayRequire may stay unfilled when the Hospitality mod is not active.
 */
using RimWorld;
using Verse;

namespace WelbeVik;

[DefOf]
public static class GM_DefOf
{
	public static ThingDef GM_WaterDrill;

	public static ThingDef GM_PoolBench;

	[MayRequire("Orion.Hospitality")]
	public static ThingDef GM_PoolMarker;

	public static TerrainDef GM_PoolWall;

	public static JobDef GM_OperateWaterDrill;

	public static JobDef GM_SitOnPoolBench;

	[MayRequire("Orion.Hospitality")]
	public static JobDef GM_PayAndSwim;

	public static ThoughtDef GM_HotSpringMood;

	public static RoomRoleDef GM_PrivatePool;

	public static RoomRoleDef GM_PublicPool;

	public static ThoughtDef HotSpring;
	
	public static HediffDef GM_Rejuvenation;

	static GM_DefOf()
	{
		DefOfHelper.EnsureInitializedInCtor(typeof(GM_DefOf));
	}
}
