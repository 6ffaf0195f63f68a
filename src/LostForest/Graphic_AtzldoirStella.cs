/*
 * Supplies the star lamp's graphics, each drawing a flat plane at the given location, sized by the
 * def's drawSize. StellaA and GlowA pick frame (TicksGame/8)%8. StellaB and GlowB pick
 * (TicksGame/8)%16-8, which is valid only in the second 64 ticks of each 128-tick cycle; this
 * matches the half the comp chooses for them. The glow variants turn by extraRotation and can dim
 * their material. StellaGlow is a single texture whose alpha follows a 128-tick sawtooth.
 */
using UnityEngine;
using Verse;
using RimWorld;

namespace LostForest
{
    public class Graphic_AtzldoirStellaA : Graphic_Collection
    {
        private const int TicksPerFrameChange = 8;

        public override Material MatSingle
        {
            get
            {
                // MatSingle returns a random frame's material; DrawWorker chooses its own frame
                // from the tick instead.
                return subGraphics[Rand.Range(0, subGraphics.Length)].MatSingle;
            }
        }


        public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            // The draw size comes from the def, so nothing is drawn without one.
            if (thingDef == null)
                return;
            if (subGraphics == null)
            {
                Log.ErrorOnce("Graphic_AtzldoirStellaA has no subgraphics " + thingDef, 358773633);
                return;
            }
            int ticksGame = Find.TickManager.TicksGame;
            int frameCounter = ticksGame / TicksPerFrameChange;
            // Example at TicksGame 1000: 1000/8 is 125, and 125 % 8 gives frame 5.
            int frame = frameCounter % 8;

            // If the collection has fewer than 8 frames, the high indices fall back to frame 0 and
            // the error is logged only once.
            if (frame < 0 || frame >= subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + frame, 7453436);
                frame = 0;
            }
            Graphic graphic = subGraphics[frame];
            Vector2 drawSize = thingDef.graphicData.drawSize;
            // The plane lies in the x-z plane, so its y scale stays 1 and drawSize.y scales z.
            Vector3 rSize = new Vector3(drawSize.x, 1f, drawSize.y);
            Matrix4x4 matrix;
            // The identity rotation means neither rot nor extraRotation turns the star.
            matrix = Matrix4x4.TRS(loc, Quaternion.identity, rSize);

            Graphics.DrawMesh(MeshPool.plane10, matrix, graphic.MatSingle, 0);
        }

        public override string ToString()
        {
            return string.Concat("AtzldoirStellaA(subGraphic[0]=", subGraphics[0].ToString(), ", count=", subGraphics.Length, ")");
        }
    }

    public class Graphic_AtzldoirStellaB : Graphic_Collection
    {
        private const int TicksPerFrameChange = 8;

        public override Material MatSingle
        {
            get
            {
                return subGraphics[Rand.Range(0, subGraphics.Length)].MatSingle;
            }
        }


        public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            if (thingDef == null)
                return;
            if (subGraphics == null)
            {
                Log.ErrorOnce("Graphic_AtzldoirStellaB has no subgraphics " + thingDef, 358773633);
                return;
            }
            int ticksGame = Find.TickManager.TicksGame;
            int frameCounter = ticksGame / TicksPerFrameChange;
            // Example: at tick 1000, 125 % 16 is 13, giving frame 5. At tick 40, 5 % 16 is 5,
            // giving -3, which the guard below turns into frame 0.
            int frame = frameCounter % 16 - 8;

            // This range check also catches the negative values produced in the first half of the
            // cycle.
            if (frame < 0 || frame >= subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + frame, 7453436);
                frame = 0;
            }

            Graphic graphic = subGraphics[frame];
            Vector2 drawSize = thingDef.graphicData.drawSize;
            Vector3 rSize = new Vector3(drawSize.x, 1f, drawSize.y);
            Matrix4x4 matrix;
            matrix = Matrix4x4.TRS(loc, Quaternion.identity, rSize);

            Graphics.DrawMesh(MeshPool.plane10, matrix, graphic.MatSingle, 0);
        }

        public override string ToString()
        {
            return string.Concat("AtzldoirStellaB(subGraphic[0]=", subGraphics[0].ToString(), ", count=", subGraphics.Length, ")");
        }
    }


    public class Graphic_AtzldoirStellaGlowA : Graphic_Collection
    {
        private const int TicksPerFrameChange = 8;

        /// <summary>
        /// The default of 1 leaves the material's colour untouched when drawing.
        /// </summary>
        protected float matAlpha = 1f;

        public float Alpha
        {
            get
            {
                return this.matAlpha;
            }
            set
            {
                // The setter clamps the value into 0..1, so a stored alpha never exceeds 1 or goes
                // below 0.
                this.matAlpha = Mathf.Clamp01(value);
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
            if (thingDef == null)
                return;
            if (subGraphics == null)
            {
                Log.ErrorOnce("Graphic_AtzldoirStellaGlowA has no subgraphics " + thingDef, 358773633);
                return;
            }
            int ticksGame = Find.TickManager.TicksGame;
            int frameCounter = ticksGame / TicksPerFrameChange;
            int frame = frameCounter % 8;

            if (frame < 0 || frame >= subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + frame, 7453436);
                frame = 0;
            }

            Graphic graphic = subGraphics[frame];
            Vector2 drawSize = thingDef.graphicData.drawSize;
            Vector3 rSize = new Vector3(drawSize.x, 1f, drawSize.y);
            Matrix4x4 matrix;
            // Unlike the base graphics, glows turn around the vertical axis by extraRotation.
            matrix = Matrix4x4.TRS(loc, Quaternion.AngleAxis(extraRotation, Vector3.up), rSize);
            Material matSingle = graphic.MatSingle;
            // The alpha is scaled only when below 1, from the graphic's own colour, and the result
            // is written into the frame's material colour itself.
            if (matAlpha < 1f)
            {
                Color t = graphic.Color;
                t.a *= matAlpha;
                matSingle.color = t;
            }
            Graphics.DrawMesh(MeshPool.plane10, matrix, matSingle, 0);
        }

        public override string ToString()
        {
            return string.Concat("AtzldoirStellaGlowA(subGraphic[0]=", subGraphics[0].ToString(), ", count=", subGraphics.Length, ")");
        }
    }

    public class Graphic_AtzldoirStellaGlowB : Graphic_Collection
    {
        private const int TicksPerFrameChange = 8;

        protected float matAlpha = 1f;

        public float Alpha
        {
            get
            {
                return this.matAlpha;
            }
            set
            {
                this.matAlpha = Mathf.Clamp01(value);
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
            if (thingDef == null)
                return;
            if (subGraphics == null)
            {
                Log.ErrorOnce("Graphic_AtzldoirStellaGlowB has no subgraphics " + thingDef, 358773633);
                return;
            }
            int ticksGame = Find.TickManager.TicksGame;

            int frameCounter = ticksGame / TicksPerFrameChange;
            // This uses the same second-half frame formula as StellaB, so the glow stays in step
            // with it.
            int frame = frameCounter % 16 - 8;

            if (frame < 0 || frame >= subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + frame, 7453436);
                frame = 0;
            }

            Graphic graphic = subGraphics[frame];
            Vector2 drawSize = thingDef.graphicData.drawSize;
            Vector3 rSize = new Vector3(drawSize.x, 1f, drawSize.y);
            Matrix4x4 matrix;
            matrix = Matrix4x4.TRS(loc, Quaternion.AngleAxis(extraRotation, Vector3.up), rSize);
            Material matSingle = graphic.MatSingle;
            if (matAlpha < 1f)
            {
                Color t = graphic.Color;
                t.a *= matAlpha;
                matSingle.color = t;
            }
            Graphics.DrawMesh(MeshPool.plane10, matrix, matSingle, 0);
        }

        public override string ToString()
        {
            return string.Concat("AtzldoirStellaGlowB(subGraphic[0]=", subGraphics[0].ToString(), ", count=", subGraphics.Length, ")");
        }
    }

    /// <summary>
    /// A single-texture glow used for overlays C and D; its alpha is recomputed on every draw.
    /// </summary>
    public class Graphic_AtzldoirStellaGlow : Graphic_Single
    {
        protected float matAlpha = 1f;
        public float Alpha
        {
            get
            {
                return this.matAlpha;
            }
            set
            {
                this.matAlpha = Mathf.Clamp01(value);
            }
        }

        public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            if (thingDef == null)
                return;
            Vector2 drawSize = thingDef.graphicData.drawSize;
            Vector3 rSize = new Vector3(drawSize.x, 1f, drawSize.y);
            Matrix4x4 matrix;
            matrix = Matrix4x4.TRS(loc, Quaternion.AngleAxis(extraRotation, Vector3.up), rSize);

            Material matSingle = this.MatSingle;
            // Example at tick 1000: 1000 % 128 is 104, and 104/256 + 0.5 gives alpha 0.90625. The
            // alpha rises from 0.5 toward 1 and drops back every 128 ticks.
            int cycleTick = Find.TickManager.TicksGame % 128;

            Alpha = cycleTick / 256f;
            Alpha += 0.5f;
            Color temp_c = matSingle.color;
            // The computed alpha replaces the material's alpha rather than scaling it.
            temp_c.a = matAlpha;
            matSingle.color = temp_c;
            Graphics.DrawMesh(MeshPool.plane10, matrix, matSingle, 0);
        }

        public override string ToString()
        {
            return string.Concat("AtzldoirStellaGlow(subGraphic[0]=", this.MatSingle.ToString(), ")");
        }
    }
}
