// A small replacement of the Hospitality mod's guest check: a pawn not of the player's faction is a guest.
using RimWorld;
using Verse;

namespace Hospitality.Utilities;

public static class GuestUtility
{
	public static bool IsGuest(Pawn pawn) => pawn.Faction != Faction.OfPlayer;
}
