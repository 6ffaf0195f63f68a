/*
 * Gives a powered lamp building an animated sun overlay, a glow corona drawn on top of it, and
 * flare particles that alternate between two mote kinds. The properties class binds the component
 * and shows the overlay on the placement ghost. The component caches the parent's power trader at
 * spawn, and on each rare tick and each draw it returns early while that trader reports power off.
 * Both graphics are static and shared by every lamp: the overlay steps through its frames by game
 * tick, and the corona draws one material that an alpha below 1 tints.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using RimWorld;

namespace LostForest
{
    public class CompProperties_OverlayDaliusSunLamp : CompProperties
    {
        /// <summary>
        /// Links these properties to CompOverlayDaliusSunLamp, so a def listing them gets that
        /// component.
        /// </summary>
        public CompProperties_OverlayDaliusSunLamp()
        {
            compClass = typeof(CompOverlayDaliusSunLamp);
        }
        public Vector3 offset;
        /// <summary>
        /// Draws the placement ghost with the shared overlay graphic tinted to ghostCol, at the
        /// centre cell lifted to drawAltitude, with no extra rotation.
        /// </summary>
        public override void DrawGhost(IntVec3 center, Rot4 rot, ThingDef thingDef, Color ghostCol, AltitudeLayer drawAltitude, Thing thing = null)
        {
            Graphic graphic = GhostUtility.GhostGraphicFor(CompOverlayDaliusSunLamp.DaliusSunOverlay, thingDef, ghostCol);
            graphic.DrawFromDef(center.ToVector3ShiftedWithAltitude(drawAltitude), rot, thingDef, 0f);
        }
    }
    
    /// <summary>
    /// The attribute makes the static GraphicDatabase lookups below run during game startup, when
    /// texture loading is allowed.
    /// </summary>
    [StaticConstructorOnStartup]
    public class CompOverlayDaliusSunLamp : ThingComp
    {
        public CompProperties_OverlayDaliusSunLamp Props => (CompProperties_OverlayDaliusSunLamp)this.props;

        /// <summary>
        /// A Graphic_Collection loaded from the texture folder at this path; its subgraphics are
        /// the animation frames.
        /// </summary>
        public static readonly Graphic DaliusSunOverlay = GraphicDatabase.Get<Graphic_OverlayDaliusSunLamp>
        (
            "Things/Special/Overlay_DaliusSunLamp",
            ShaderDatabase.TransparentPostLight,
            Vector2.one,
            Color.white
        );

        public static readonly Graphic DaliusSunCorona = GraphicDatabase.Get<Graphic_OverlayDaliusSunLampGlow>
        (
            "Things/Special/Mote_DaliusSunLamp/GlowCorona",
            ShaderDatabase.MoteGlow,
            Vector2.one,
            Color.white
        );

        /// <summary>
        /// Set in PostSpawnSetup and null when the parent has no CompPowerTrader; a null trader
        /// counts as powered in both checks below.
        /// </summary>
        protected CompPowerTrader powertraderComp;

        // Draw "Flare" overlay motes.
        private bool FlareToggle = false;

        public override void CompTickRare()
        {
            base.CompTickRare();
            if (powertraderComp != null && !powertraderComp.PowerOn) { return; }
            // Each powered rare tick flips the toggle and throws the other flare, so A and B
            // alternate, each at size 2.
            if (FlareToggle == true)
            {
                FlareToggle = false;
                LFMoteMaker.ThrowParticle_DaliusLampFlareA(parent.DrawPos, parent.Map, 2f);
            }
            else
            {
                FlareToggle = true;
                LFMoteMaker.ThrowParticle_DaliusLampFlareB(parent.DrawPos, parent.Map, 2f);
            }
        }

        public override void PostDraw()
        {
            base.PostDraw();
            if (powertraderComp != null && !powertraderComp.PowerOn) { return; }
            Vector3 position = parent.DrawPos;
            // Raising y lifts the overlay above the parent's own draw altitude so it renders over
            // the lamp body.
            position.y += 0.046875f;
            DaliusSunOverlay.Draw(position, Rot4.North, parent);
            // The corona sits 0.1 further along z than the overlay, at the same raised y.
            position.z += 0.1f;
            DaliusSunCorona.Draw(position, Rot4.North, parent);
        }
        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            this.powertraderComp = this.parent.GetComp<CompPowerTrader>();
        }
    }

    /// <summary>
    /// Each draw picks one frame from the game tick count and draws it unrotated at the def's draw
    /// size.
    /// </summary>
    public class Graphic_OverlayDaliusSunLamp : Graphic_Collection
    {
        private const int TicksPerFrameChange = 15;

        public override Material MatSingle
        {
            get
            {
                // Returns a random frame's material on every access, so code reading MatSingle
                // directly gets a different frame each time.
                return this.subGraphics[Rand.Range(0, this.subGraphics.Length)].MatSingle;
            }
        }

        public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            if (thingDef == null) { return; }
            if (this.subGraphics == null)
            {
                Log.ErrorOnce("Graphic_OverlayDaliusSunLamp has no subgraphics " + thingDef, 358773633, false);
                return;
            }

            int ticks = Find.TickManager.TicksGame;
            // Each frame lasts TicksPerFrameChange ticks and the index wraps over the frame count:
            // tick 100 with 4 frames gives 100/15 = 6, then 6 % 4 = 2.
            int frameCounter = ticks / TicksPerFrameChange;

            int index = frameCounter % this.subGraphics.Length;
            // A negative tick count would make the modulo negative; any out-of-range index falls
            // back to frame 0 with a one-time error.
            if (index < 0 || index >= this.subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + index, 7453436, false);
                index = 0;
            }
            var subGraph = this.subGraphics[index];
            Vector2 vector = thingDef.graphicData.drawSize;
            // x and z take the def's drawSize while y stays 1 for the flat plane mesh; the rot
            // argument is not used.
            Vector3 s = new Vector3(vector.x, 1f, vector.y);
            Matrix4x4 matrix = default(Matrix4x4);
            matrix.SetTRS(loc, Quaternion.identity, s);
            Graphics.DrawMesh(MeshPool.plane10, matrix, subGraph.MatSingle, 0);
            return;
        }

        public override string ToString()
        {
            return "OverlayDaliusSunLamp(subGraphic[0]=" + this.subGraphics[0] + ", count=" + this.subGraphics.Length + ")";
        }
    }

    public class Graphic_OverlayDaliusSunLampGlow : Graphic_Single
    {
        protected float matAlpha = 1f;
        /// <summary>
        /// The setter clamps to 0–1, so 1.4 becomes 1 and -0.2 becomes 0.
        /// </summary>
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
            if (thingDef == null) { return; }
            Vector2 vector = thingDef.graphicData.drawSize;
            Vector3 s = new Vector3(vector.x, 1f, vector.y);
            Matrix4x4 matrix = default(Matrix4x4);
            // Unlike the overlay, this rotates by extraRotation around the up axis.
            matrix.SetTRS(loc, Quaternion.AngleAxis(extraRotation, Vector3.up), s);
            Material material = this.MatSingle;
            // The alpha scales the graphic's own colour, and the result is written into the shared
            // material's colour on every draw while Alpha is below 1.
            if (this.matAlpha < 1f)
            {
                Color color2 = this.Color;
                color2.a *= this.matAlpha;
                material.color = color2;
            }
            Graphics.DrawMesh(MeshPool.plane10, matrix, material, 0);
            return;
        }

        public override string ToString()
        {
            return "OverlayDaliusSunLampGlow(subGraphic[0]=" + this.MatSingle + ")";
        }
    }
}
