/*
 * Turns colonist drilling work into hot spring ground that grows outward from existing hot spring
 * cells. The operate-drill job driver feeds work through DrillWorkDone. Once the stored work
 * passes 10000, one eligible cell near the drill is converted and progress starts again.
 * GetValidTargets decides which cells are eligible, and CanDrillNow uses it too, so drilling stops
 * once nothing is left to convert or the drill is switched off. Progress is saved and shown in the
 * inspect pane as a percentage.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace WelbeVik
{
    [HotSwappable]
    public class CompWaterDrill : ThingComp
    {
        private float portionProgress;

        public static readonly IntVec3[] CardinalDirs = new IntVec3[]
        {
            IntVec3.North,
            IntVec3.South,
            IntVec3.East,
            IntVec3.West
        };

        public float ProgressToNextPortionPercent
        {
            get
            {
                // Fraction of a portion done: 2500 stored work shows as 25%.
                return portionProgress / WorkPerPortionBase;
            }
        }

        public override void PostExposeData()
        {
            Scribe_Values.Look(ref portionProgress, "portionProgress", 0f);
        }

        public void DrillWorkDone(Pawn driller, int delta)
        {
            portionProgress += driller.GetStatValue(StatDefOf.DeepDrillingSpeed) * delta;
            // Work beyond the threshold is discarded, and progress resets even when no target was
            // found.
            if (portionProgress > WorkPerPortionBase)
            {
                TrySpreadWater();
                portionProgress = 0f;
            }
        }

        private void TrySpreadWater()
        {
            var map = parent.Map;
            var validTargets = GetValidTargets(map, parent.Position);
            if (validTargets.Count > 0)
            {
                // Only the first target in radial order changes per portion, so the ground spreads
                // one cell at a time.
                SetHotspringTerrain(map, validTargets[0]);
            }
        }

        private void SetHotspringTerrain(Map map, IntVec3 cell)
        {
            map.terrainGrid.SetTerrain(cell, TerrainDefOf.HotSpring);
        }

        public bool CanDrillNow()
        {
            var comp = parent.GetComp<CompFlickable>();
            if (comp != null && !comp.SwitchIsOn)
            {
                return false;
            }

            return GetValidTargets(parent.Map, parent.Position).Count > 0;
        }

        public override string CompInspectStringExtra()
        {
            if (parent.Spawned)
            {
                return "ProgressToNextPortion".Translate() + ": " + ProgressToNextPortionPercent.ToStringPercent("F0");
            }

            return null;
        }

        private const float WorkPerPortionBase = 10000f;

        public static bool IsAdjacentToHotSpring(Map map, IntVec3 cell)
        {
            foreach (var dir in CardinalDirs)
            {
                var adjCell = cell + dir;
                if (adjCell.InBounds(map))
                {
                    var terrainAt = map.terrainGrid.BaseTerrainAt(adjCell);
                    if (terrainAt == TerrainDefOf.HotSpring)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static List<IntVec3> GetValidTargets(Map map, IntVec3 center)
        {
            var targets = new List<IntVec3>();
            foreach (var cell in GenRadial.RadialCellsAround(center, Radius, true))
            {
                // A cell qualifies if it has no building on it (the drill's own cell excepted),
                // has natural terrain, has base terrain that is not yet hot spring, and has a hot
                // spring cardinal neighbour.
                if (cell.InBounds(map) && (cell.GetEdifice(map) == null || cell == center) &&
                    cell.GetTerrain(map).natural &&
                    map.terrainGrid.BaseTerrainAt(cell) != TerrainDefOf.HotSpring)
                {
                    if (IsAdjacentToHotSpring(map, cell))
                    {
                        targets.Add(cell);
                    }
                }
            }

            return targets;
        }

        /// <summary>
        /// A radius of 2.6 reaches offsets such as (2,1) at distance 2.24 but not (2,2) at 2.83.
        /// </summary>
        public const float Radius = 2.6f;
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
    public class HotSwappableAttribute : Attribute
    {
    }
}
