/*
 * Holds a per-building entry fee, shows a fee gizmo for it, and charges silver from a pawn's
 * inventory. CanAfford is the test and ReceivePayment the charge. HospitalityUtility picks the
 * nearest marker in a pool room and tests CanAfford, and JobDriver_PayAndSwim later calls
 * ReceivePayment at the marker. Gizmo_PoolMarker changes the fee only through SetRentalFee.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Verse;
using RimWorld;
using Verse.AI;

namespace WelbeVik
{
    /// <summary>
    /// A marker building in a hospitality pool that keeps track of a rental fee that can be changed by the user.
    /// </summary>
    public class Building_PoolMarker : Building
    {
        private int rentalFee = 10;

        public int RentalFee => rentalFee;

        public void SetRentalFee(int value)
        {
            // Negative values become 0, so the minus button stops at a free pool: a fee of 3 minus
            // 5 gives -2, which is stored as 0.
            rentalFee = Mathf.Clamp(value, 0, int.MaxValue);
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref rentalFee, nameof(rentalFee), 10);
        }

        public override IEnumerable<Gizmo> GetGizmos()
        {
            foreach (Gizmo c in base.GetGizmos())
            {
                yield return c;
            }

            yield return new Gizmo_PoolMarker(Find.Selector.SelectedObjects.OfType<Building_PoolMarker>().ToArray());
        }

        public void ReceivePayment(Pawn pawn, IntVec3 dropPos)
        {
            if (rentalFee <= 0)
            {
                return;
            }

            int remaining = rentalFee;
            // ToList takes a snapshot because TryDrop removes items from the container being
            // looped over.
            foreach (Thing t in pawn.inventory.innerContainer.ToList())
            {
                if (t.def == ThingDefOf.Silver && remaining > 0)
                {
                    // Takes up to the unpaid rest from each silver stack: a fee of 10 with stacks
                    // of 4 and 20 drops 4, then 6. If the pawn holds less silver than the fee, all
                    // of it is dropped and the method simply returns.
                    int amountToDrop = Mathf.Min(remaining, t.stackCount);
                    if (pawn.inventory.innerContainer.TryDrop(t, dropPos, Map, ThingPlaceMode.Direct, amountToDrop, out Thing _))
                    {
                        remaining -= amountToDrop;
                    }
                }

                if (remaining <= 0)
                {
                    break;
                }
            }
        }

        public bool CanAfford(Pawn pawn)
        {
            if (rentalFee <= 0)
            {
                return true;
            }

            int silver = 0;
            // Adds up silver stacks and returns as soon as the running total reaches the fee.
            foreach (Thing t in pawn.inventory.innerContainer)
            {
                if (t.def == ThingDefOf.Silver)
                {
                    silver += t.stackCount;
                    if (silver >= rentalFee)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
