/*
 * Adjusts how a bathing pawn is drawn on the map: before the vanilla renderer runs, it turns and
 * moves the pawn onto the thing its current job targets, and may hide the body.
 */
using HarmonyLib;
using LostForest;
using RimWorld;
using System.Linq;
using UnityEngine;
using Verse;

namespace LF_HarmonyPatche
{
    [HarmonyPatch(typeof(PawnRenderer), "RenderPawnInternal",
       new[] { typeof(Vector3), typeof(float), typeof(bool), typeof(Rot4), typeof(Rot4), typeof(RotDrawMode), typeof(bool), typeof(bool), typeof(bool) })]
    internal class LFHarmony_RenderPawnInternalPatch1
    {
        private static void Prefix(PawnRenderer __instance, ref bool renderBody, ref Vector3 rootLoc, ref float angle, ref bool portrait)
        {
            // The renderer's pawn field is private, so Harmony's reflection helper reads it.
            Pawn pawn = Traverse.Create(__instance).Field("pawn").GetValue<Pawn>();

            if (!portrait && pawn != null && !pawn.Dead && pawn.Map != null && pawn.RaceProps.Humanlike
                && pawn.health.hediffSet.HasHediff(HediffDef.Named("Hed_LFBathing"), false))
            {
                var tempSitting = pawn.CurJob.targetB.Thing;

                var rot = tempSitting.Rotation;
                angle = rot.AsAngle;

                // Clamped to at least layer 15, so a lower-layer thing still gives layer 15.
                var Layer = (AltitudeLayer)Mathf.Max((int)tempSitting.def.altitudeLayer, 15);
                var v3 = pawn.Position.ToVector3ShiftedWithAltitude(Layer);
                var v2 = v3;
                v2.y += 0.027f;

                float z = -__instance.BaseHeadOffsetAt(Rot4.South).z;
                var f = rot.FacingCell.ToVector3();
                // The pawn is drawn at its cell centre on that layer, raised slightly, replacing
                // the incoming position.
                rootLoc = v3;
                rootLoc.y += 0.0078f;

                // Otherwise renderBody keeps its incoming value.
                if (tempSitting.def == LFDefOf.LF_Spring)
                    renderBody = false;

                if (LostForestSettings.HotSpringJoyRenderBody == false)
                    renderBody = false;
            }
        }
    }
}
