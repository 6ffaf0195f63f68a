/*
 * Draws a 140×75 panel for a pawn's ward, with a label on the top half and a bar plus an "HP /
 * 100" readout on the bottom. It reads DrarrWardHP and WardEnabled from pawnsComp, which must be
 * set before drawing. The bar is blue while the ward is enabled and grey otherwise.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace LostForest
{
    [StaticConstructorOnStartup]
    public class Gizmo_LFDrarrWardInfo : Gizmo
    {
        private static readonly Texture2D FullShieldBarTex = SolidColorMaterials.NewSolidColorTexture(new Color(0.2f, 0.4f, 0.6f));

        private static readonly Texture2D RechargeShieldBarTex = SolidColorMaterials.NewSolidColorTexture(new Color(0.2f, 0.2f, 0.2f));

        private static readonly Texture2D EmptyShieldBarTex = SolidColorMaterials.NewSolidColorTexture(Color.clear);

        public CompLFPureBloodOfAzureDrarr pawnsComp;

        public Gizmo_LFDrarrWardInfo()
        {
            // A low order sorts this gizmo before gizmos with higher order values.
            order = -87f;
        }

        public override float GetWidth(float maxWidth)
        {
            return 140f;
        }

        public override bool Visible
        {
            get
            {
                return base.Visible;
            }
        }

        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth)
        {
            Rect overRect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
            Find.WindowStack.ImmediateWindow(984888, overRect, WindowLayer.GameUI, delegate
            {
                Rect rect = overRect.AtZero().ContractedBy(6f);
                Rect rect2 = rect;
                rect2.height = overRect.height / 2f;
                Text.Font = GameFont.Tiny;
                Widgets.Label(rect2, "Drarr ward");
                Rect rect3 = rect;
                rect3.yMin = overRect.height / 2f;
                // The maximum is fixed at 100 here, so 45 HP fills 0.45 of the bar.
                float fillPercent = pawnsComp.DrarrWardHP / 100f;
                if (pawnsComp.WardEnabled)
                {
                    Widgets.FillableBar(rect3, fillPercent, FullShieldBarTex, EmptyShieldBarTex, doBorder: false);
                }
                else
                {
                    Widgets.FillableBar(rect3, fillPercent, RechargeShieldBarTex, EmptyShieldBarTex, doBorder: false);
                }

                Text.Font = GameFont.Small;
                Text.Anchor = TextAnchor.MiddleCenter;
                Widgets.Label(rect3, pawnsComp.DrarrWardHP.ToString("F0") + " / " + 100f.ToString("F0"));
                // Resetting the anchor keeps later GUI text from being centred.
                Text.Anchor = TextAnchor.UpperLeft;
            });
            // The panel handles no clicks.
            return new GizmoResult(GizmoState.Clear);
        }
    }
}
