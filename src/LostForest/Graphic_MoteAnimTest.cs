/*
 * Animates a mote by cycling through its collection's frames every 15 ticks, using the mote's own
 * position, rotation and scale. The graphic's colour is multiplied by the mote's instance colour,
 * and its alpha by the mote's fade. A shared property block carries the tint, so the material's
 * colour is set only through the block.
 */
using UnityEngine;
using Verse;

namespace LostForest
{
    [StaticConstructorOnStartup]
    public class Graphic_MoteAnimTest : Graphic_Collection
    {
        private const int TicksPerFrameChange = 15;

        /// <summary>
        /// This one static block is reused for every draw; it is refilled with the colour just
        /// before each use.
        /// </summary>
        protected static MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();

        protected virtual bool ForcePropertyBlock
        {
            get
            {
                return false;
            }
        }

        public override Material MatSingle
        {
            get
            {
                return subGraphics[Rand.Range(0, subGraphics.Length)].MatSingle;
            }
        }

        public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            // DrawWorker always draws on layer 0 and ignores loc, rot and extraRotation; the
            // placement comes from the mote.
            DrawMoteInternal(loc, rot, thingDef, thing, 0);
        }

        public void DrawMoteInternal(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, int layer)
        {
            if (thingDef == null)
                return;
            if (subGraphics == null)
            {
                Log.ErrorOnce("Graphic_MoteAnim has no subgraphics " + thingDef, 358773633);
                return;
            }
            // The cast requires the thing to be a Mote.
            Mote mote = (Mote)thing;
            float alpha = mote.Alpha;
            // A fully faded mote is skipped before any frame work is done.
            if (alpha <= 0f)
            {
                return;
            }
            int ticksGame = Find.TickManager.TicksGame;
            int frameCounter = ticksGame / TicksPerFrameChange;
            // Unlike the lamp graphics, this cycles through every frame. Example with 4 frames at
            // tick 1000: 1000/15 is 66, and 66 % 4 gives frame 2.
            int frame = frameCounter % subGraphics.Length;

            if (frame < 0 || frame >= subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + frame, 7453436);
                frame = 0;
            }

            Graphic graphic = subGraphics[frame];
            Color color = Color * mote.instanceColor;
            color.a *= alpha;

            // The mote's exactScale is stretched by the graphic's drawSize on x and z.
            Vector3 rSize = mote.exactScale;
            rSize.x *= data.drawSize.x;
            rSize.z *= data.drawSize.y;
            Matrix4x4 matrix;
            matrix = Matrix4x4.TRS(mote.DrawPos, Quaternion.AngleAxis(mote.exactRotation, Vector3.up), rSize);
            Material matSingle = graphic.MatSingle;
            // When the tint matches the material, the plain draw is used. Otherwise the property
            // block applies the tint without changing the material.
            if (!ForcePropertyBlock && color.IndistinguishableFrom(matSingle.color))
            {
                Graphics.DrawMesh(MeshPool.plane10, matrix, matSingle, layer, null, 0);
            }
            else
            {
                propertyBlock.SetColor(ShaderPropertyIDs.Color, color);
                Graphics.DrawMesh(MeshPool.plane10, matrix, matSingle, layer, null, 0, propertyBlock);
            }
        }

        public override string ToString()
        {
            return string.Concat("MoteAnimTest(subGraphic[0]=", subGraphics[0].ToString(), ", count=", subGraphics.Length, ")");
        }
    }
}
