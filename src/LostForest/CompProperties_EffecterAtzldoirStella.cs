/*
 * Properties that bind CompEffecterAtzldoirStella as the comp class and draw that component's
 * StellaBaseA graphic, tinted to the ghost colour, as the placement preview.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace LostForest
{
    public class CompProperties_EffecterAtzldoirStella : CompProperties
    {
        public CompProperties_EffecterAtzldoirStella()
        {
            this.compClass = typeof(CompEffecterAtzldoirStella);
        }

        public Vector3 offset;

        public override void DrawGhost(IntVec3 center, Rot4 rot, ThingDef thingDef, Color ghostCol, AltitudeLayer drawAltitude, Thing thing = null)
        {
            Graphic graphic = GhostUtility.GhostGraphicFor(CompEffecterAtzldoirStella.StellaBaseA, thingDef, ghostCol);
            graphic.DrawFromDef(center.ToVector3ShiftedWithAltitude(drawAltitude), rot, thingDef, 0f);
        }
    }
}
