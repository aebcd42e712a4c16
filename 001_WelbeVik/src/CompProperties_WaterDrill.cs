/*
 * Properties that attach CompWaterDrill to the drill's building def.
 */
using Verse;

namespace WelbeVik;

public class CompProperties_WaterDrill : CompProperties
{
	public CompProperties_WaterDrill()
	{
		compClass = typeof(CompWaterDrill);
	}
}
