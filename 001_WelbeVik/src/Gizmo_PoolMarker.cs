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
            var textRect = rect.LeftPartPixels(175f).ContractedBy(5f);
            GUI.BeginGroup(textRect);
            var curY = 0f;
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.UpperLeft;
            var title = "GM_PoolMarkerEntryFee".Translate();
            var titleSize = Text.CalcSize(title);
            var titleRect = new Rect(0f, curY, textRect.width, titleSize.y);
            curY += titleSize.y;
            Widgets.Label(titleRect, title);
            Text.Font = GameFont.Small;
            Text.Anchor = TextAnchor.MiddleLeft;
            var feeRowRect = new Rect(0f, curY, textRect.width, 20f);
            LabelRow(ref feeRowRect, "GM_PoolMarkerFee".Translate(), feeString);
            Text.Anchor = TextAnchor.UpperLeft;
            Text.Font = GameFont.Tiny;
            GUI.EndGroup();
            // The button column is (75 - 10) / 2.25 ≈ 28.9 pixels wide, about 18.9 after the
            // 5-pixel inset, and DrawButtons stacks three squares of that size in it.
            var buttonsRect = rect.RightPartPixels((rect.height - 10f) / 2.25f).ContractedBy(5f);
            DrawButtons(buttonsRect);
            // Clicks inside the panel are absorbed so they do not reach the map beneath.
            GenUI.AbsorbClicksInRect(rect);
            return new GizmoResult(GizmoState.Interacted);
        }

        private string GetRangeString()
        {
            // Min and max over the selection: equal fees show one value, otherwise a range such as
            // 10 - 30.
            var min = selection.Min(m => m.RentalFee);
            var max = selection.Max(m => m.RentalFee);
            if (min == max)
            {
                return min.ToStringMoney("F0");
            }

            return min.ToStringMoney("F0") + " - " + max.ToStringMoney("F0");
        }

        private void DrawButtons(Rect rect)
        {
            var width = rect.width;
            // The middle square is centred vertically on the column, with the up square directly
            // above it and the down square directly below.
            var autoRect = new Rect(rect.x, rect.center.y - width / 2f, width, width);
            var upRect = new Rect(rect.x, autoRect.y - width, width, width);
            var downRect = new Rect(rect.x, autoRect.yMax, width, width);
            if (Widgets.ButtonImage(autoRect, ContentFinder<Texture2D>.Get("UI/Commands/ButtonNumberAuto", true),
                    ButtonColor))
            {
                // The middle button sets every selected marker to 30; the up and down buttons add
                // or subtract 5.
                SetAllRentalFees(30);
            }

            if (Widgets.ButtonImage(upRect, ContentFinder<Texture2D>.Get("UI/Commands/ButtonNumberUp", true),
                    ButtonColor))
            {
                AdjustRentalFee(5);
            }

            if (Widgets.ButtonImage(downRect, ContentFinder<Texture2D>.Get("UI/Commands/ButtonNumberDown", true),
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
            var titleSize = Text.CalcSize(title);
            var labelSize = Text.CalcSize(label);
            var titleRect = new Rect(inRect.x, inRect.y, titleSize.x, titleSize.y);
            // Values start 110 pixels from the row's left edge so they line up in a column.
            var labelRect = new Rect(inRect.x + 110f, inRect.y, labelSize.x, labelSize.y);
            Widgets.Label(titleRect, title);
            Widgets.Label(labelRect, label);
            Text.Font = GameFont.Tiny;
            // Moves the row down by its own height, 20 pixels here, ready for a next row.
            inRect.y += inRect.height;
        }
    }
}
