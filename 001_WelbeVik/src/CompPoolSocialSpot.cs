/*
 * A gather spot whose type lets the ritual patch exclude pool spots.
 */
using RimWorld;
using Verse;

namespace WelbeVik;

public class CompPoolSocialSpot : CompGatherSpot
{
}
