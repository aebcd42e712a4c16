/*
 * Draws the entry-fee panel for pool markers: a title, the current fee or a min-max range, and
 * three buttons that change the fee. The fee text is built once in the constructor, so it shows
 * the values from when the gizmo was created. Each button click goes through SetRentalFee on every
 * marker in the selection array, and SetRentalFee clamps the result at zero.
 */
using System.Linq;
using UnityEngine;
using Verse;

namespace WelbeVik
{
    public class Gizmo_PoolMarker : Gizmo
    {
        private static readonly Color ButtonColor = new Color(0.97265625f, 0.6953125f, 0.3359375f);
        private readonly string feeString;
        private readonly Building_PoolMarker[] selection;

        public Gizmo_PoolMarker(Building_PoolMarker[] markers)
        {
            selection = markers;
            if (markers.Length == 1)
            {
                feeString = markers[0].RentalFee.ToStringMoney("F0");
            }
            else
            {
                feeString = GetRangeString();
            }

            order = -25f;
        }

        public override float GetWidth(float maxWidth)
        {
            return 200f;
        }

        public override bool GroupsWith(Gizmo other)
        {
            // Any two fee gizmos count as one group; each holds every selected marker.
            return other is Gizmo_PoolMarker;
        }

        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms parms)
        {
            // The panel is 200 by 75 pixels; the left 175 pixels hold the text and the right strip
            // holds the buttons.
            var rect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
            Widgets.DrawWindowBackground(rect);
            var rect2 = rect.LeftPartPixels(175f).ContractedBy(5f);
            GUI.BeginGroup(rect2);
            var num = 0f;
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.UpperLeft;
            var taggedString = "GM_PoolMarkerEntryFee".Translate();
            var vector = Text.CalcSize(taggedString);
            var rect3 = new Rect(0f, num, rect2.width, vector.y);
            num += vector.y;
            Widgets.Label(rect3, taggedString);
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.MiddleLeft;
            var rect4 = new Rect(0f, num, rect2.width, 20f);
            LabelRow(ref rect4, "GM_PoolMarkerFee".Translate(), feeString);
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Tiny;
            GUI.EndGroup();
            // The button column is (75 - 10) / 2.25 ≈ 28.9 pixels wide, about 18.9 after the
            // 5-pixel inset, and DrawButtons stacks three squares of that size in it.
            var rect5 = rect.RightPartPixels((rect.height - 10f) / 2.25f).ContractedBy(5f);
            DrawButtons(rect5);
            // Clicks inside the panel are absorbed so they do not reach the map beneath.
            GenUI.AbsorbClicksInRect(rect);
            return new GizmoResult(GizmoState.Interacted);
        }

        private string GetRangeString()
        {
            // Min and max over the selection: equal fees show one value, otherwise a range such as
            // 10 - 30.
            var num = selection.Min(m => m.RentalFee);
            var num2 = selection.Max(m => m.RentalFee);
            if (num == num2)
            {
                return num.ToStringMoney("F0");
            }

            return num.ToStringMoney("F0") + " - " + num2.ToStringMoney("F0");
        }

        private void DrawButtons(Rect rect)
        {
            var width = rect.width;
            // The middle square is centred vertically on the column, with the up square directly
            // above it and the down square directly below.
            var rect2 = new Rect(rect.x, rect.center.y - width / 2f, width, width);
            var rect3 = new Rect(rect.x, rect2.y - width, width, width);
            var rect4 = new Rect(rect.x, rect2.yMax, width, width);
            if (Widgets.ButtonImage(rect2, ContentFinder<Texture2D>.Get("UI/Commands/ButtonNumberAuto", true),
                    ButtonColor))
            {
                // The middle button sets every selected marker to 30; the up and down buttons add
                // or subtract 5.
                SetAllRentalFees(30);
            }

            if (Widgets.ButtonImage(rect3, ContentFinder<Texture2D>.Get("UI/Commands/ButtonNumberUp", true),
                    ButtonColor))
            {
                AdjustRentalFee(5);
            }

            if (Widgets.ButtonImage(rect4, ContentFinder<Texture2D>.Get("UI/Commands/ButtonNumberDown", true),
                    ButtonColor))
            {
                AdjustRentalFee(-5);
            }
        }

        private void AdjustRentalFee(int amount)
        {
            foreach (var m in selection)
            {
                m.SetRentalFee(m.RentalFee + amount);
            }
        }

        private void SetAllRentalFees(int amount)
        {
            foreach (var m in selection)
            {
                m.SetRentalFee(amount);
            }
        }

        private static void LabelRow(ref Rect inRect, string title, string label)
        {
            Text.Font = GameFont.Tiny;
            var vector = Text.CalcSize(title);
            var vector2 = Text.CalcSize(label);
            var rect = new Rect(inRect.x, inRect.y, vector.x, vector.y);
            // Values start 110 pixels from the row's left edge so they line up in a column.
            var rect2 = new Rect(inRect.x + 110f, inRect.y, vector2.x, vector2.y);
            Widgets.Label(rect, title);
            Widgets.Label(rect2, label);
            Text.Font = GameFont.Tiny;
            // Moves the row down by its own height, 20 pixels here, ready for a next row.
            inRect.y += inRect.height;
        }
    }
}
