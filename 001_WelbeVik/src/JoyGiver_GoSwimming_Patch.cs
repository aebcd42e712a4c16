/*
 * Changes the swimming joy giver so pawns can enter water from pool wall cells. The prefix first
 * requires the Odyssey check to pass. A Hospitality guest near a pool marker then gets the
 * pay-and-swim job for the marker's room, or no job when it cannot afford the fee. Otherwise it
 * gives control back to the original method when a basic need is near or no pool wall exists. Otherwise it looks for the first water cell beside a pool
 * wall that has a swim path and builds the swim job from that path. If none is found, the original
 * method runs unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using RimWorld;
using Verse;
using Verse.AI;

namespace WelbeVik
{
    [HarmonyPatch(typeof(JoyGiver_GoSwimming), "TryGiveJob")]
    public static class JoyGiver_GoSwimming_Patch
    {
        public static bool Prefix(JoyGiver_GoSwimming __instance, Pawn pawn, ref Job __result)
        {
            if (!ModLister.CheckOdyssey("Swimming"))
            {
                __result = null;
                // A null result with false means no swim job at all, and the original method is
                // skipped.
                return false;
            }

            var marker = pawn.Map.listerThings.AllThings.OfType<Building_PoolMarker>()
                .MinBy(m => m.Position.DistanceToSquared(pawn.Position));
            if (marker != null &&
                HospitalityUtility.TryGetPoolGuestJob(pawn, marker.GetRoom(RegionType.Set_All), out var guestJob, out _))
            {
                __result = guestJob;
                return false;
            }

            if (pawn.WillSoonHaveBasicNeed(0.05f))
            {
                return true;
            }

            var wallCells = FindPoolWallCells(pawn);
            if (!wallCells.Any())
            {
                return true;
            }

            if (TryFindPoolWallSwimJob(pawn, wallCells, __instance, out var job))
            {
                __result = job;
                return false;
            }

            return true;
        }

        private static List<IntVec3> FindPoolWallCells(Pawn p)
        {
            var list = new List<IntVec3>();
            // Scans every map cell on each call, so the cost grows with map size.
            foreach (var cell in p.Map.AllCells)
            {
                var terrain = cell.GetTerrain(p.Map);
                if (terrain == GM_DefOf.GM_PoolWall)
                {
                    list.Add(cell);
                }
            }

            return list;
        }

        private static bool TryFindPoolWallSwimJob(Pawn p, List<IntVec3> wallCells, JoyGiver giver, out Job job)
        {
            job = null;
            var terrainGrid = p.Map.terrainGrid;
            foreach (var wallCell in wallCells)
            {
                for (var i = 0; i < 4; i++)
                {
                    var cell = wallCell + GenAdj.CardinalDirections[i];
                    // Wall cells are tried in map order and their sides in GenAdj order; the first
                    // side that is non-toxic, safe, standable, unfogged water with a swim path
                    // wins.
                    if (cell.InBounds(p.Map) && terrainGrid.TerrainAt(cell).IsWater &&
                        cell.GetTerrain(p.Map).toxicBuildupFactor == 0f &&
                        !PawnUtility.KnownDangerAt(cell, p.Map, p) && cell.Standable(p.Map) &&
                        !cell.Fogged(p.Map) && SwimPathFinder.TryFindSwimPath(p, cell, out var path))
                    {
                        // The job targets the first path cell and queues the rest in targetQueueA,
                        // at walking pace.
                        job = JobMaker.MakeJob(giver.def.jobDef, path[0]);
                        job.targetQueueA = new List<LocalTargetInfo>();
                        for (var j = 1; j < path.Count; j++)
                        {
                            job.targetQueueA.Add(path[j]);
                        }

                        job.locomotionUrgency = LocomotionUrgency.Walk;
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
