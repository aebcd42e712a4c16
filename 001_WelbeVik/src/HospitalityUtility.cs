/*
 * Links to the Hospitality mod by reflection and builds pay-and-swim jobs for its guests. IsActive
 * checks once per session whether the mod is loaded and its guest method can be found, and it
 * caches both the result and the method. IsGuest and TryGetPoolGuestJob return early when IsActive
 * is false. TryGetPoolGuestJob picks the nearest pool marker in the room, checks the fee, then
 * picks a random reachable hot spring cell that has a swim path.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;
using System.Linq;

namespace WelbeVik;

public static class HospitalityUtility
{
    private static bool hospitalityChecked;

    private static bool hospitalityActive;

    private static MethodInfo isGuestMethod;

    public static bool IsActive
    {
        get
        {
            if (hospitalityChecked)
            {
                return hospitalityActive;
            }

            // The flag is set before the lookup, so a failed lookup is not retried: its error is
            // logged once and the mod counts as inactive.
            hospitalityChecked = true;
            hospitalityActive = ModsConfig.IsActive("Orion.Hospitality");
            if (hospitalityActive && !CacheReflection())
            {
                hospitalityActive = false;
            }

            return hospitalityActive;
        }
    }

    private static bool CacheReflection()
    {
        var type = AccessTools.TypeByName("Hospitality.Utilities.GuestUtility");
        if (type == null)
        {
            Log.Error("Could not find GuestUtility type in Hospitality mod.");
            return false;
        }

        isGuestMethod = AccessTools.Method(type, "IsGuest");
        if (isGuestMethod == null)
        {
            Log.Error("Could not find IsGuest method in GuestUtility type.");
            return false;
        }

        return true;
    }

    public static bool IsGuest(Pawn pawn)
    {
        if (!IsActive) return false;
        try
        {
            return (bool)isGuestMethod.Invoke(null, [pawn]);
        }
        catch
        {
            // Any failure of the reflected call counts as not a guest.
            return false;
        }
    }
    
    /// <summary>
    /// Returns false when this path does not apply. Returns true with a null job and canAfford
    /// false when the guest cannot pay, and true with a job otherwise.
    /// </summary>
    public static bool TryGetPoolGuestJob(Pawn pawn, Room targetRoom, out Job job, out bool canAfford)
    {
        job = null;
        canAfford = false;
        if (!IsActive || !IsGuest(pawn)) return false;
        var markers = targetRoom.ContainedThings<Building_PoolMarker>();
        if (!markers.Any()) return false;
        var marker = markers.MinBy(m => m.Position.DistanceToSquared(pawn.Position));
        // A free pool returns false here, so no pay-and-swim job is made for it.
        if (marker.RentalFee <= 0) return false;
        canAfford = marker.CanAfford(pawn);
        if (!canAfford) return true;
        var map = pawn.Map;
        var validCells = targetRoom.Cells.Where(c =>
            map.terrainGrid.TerrainAt(c) == TerrainDefOf.HotSpring &&
            pawn.CanReserveAndReach(c, PathEndMode.OnCell, Danger.None)).ToList();
        if (!validCells.Any()) return false;
        var targetCell = validCells.RandomElement();
        if (SwimPathFinder.TryFindSwimPath(pawn, targetCell, out _))
        {
            job = JobMaker.MakeJob(GM_DefOf.GM_PayAndSwim, marker, targetCell);
            return true;
        }

        return false;
    }
}
