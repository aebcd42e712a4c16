/*
 * Properties that attach CompPoolSocialSpot to a building def.
 */
using Verse;

namespace WelbeVik;

public class CompProperties_PoolSocialSpot : CompProperties
{
	public CompProperties_PoolSocialSpot()
	{
		compClass = typeof(CompPoolSocialSpot);
	}
}
