/*
 * Three looping animation graphics that differ only in frame length: 15, 30 or 8 ticks per
 * subgraphic. Each picks its frame from the global game tick, so every thing using the same
 * graphic shows the same frame at once. The chosen frame is drawn as an unrotated 1x1 plane at
 * loc, so rot, extraRotation and the def's draw size are not applied.
 */
using System;
using RimWorld;
using Verse;
using UnityEngine;

namespace LostForest
{
    //for animation with 15 ticks per subgraphics
	public class Graphic_LFLoopAnimation : Graphic_Collection
    {
        /// <summary>
        /// With 4 subgraphics one loop lasts 60 ticks.
        /// </summary>
        private const int TicksPerFrameChange = 15; //动画速度，不建议动态调整所以直接用const

        /// <summary>
        /// Returns a random subgraphic's material, not the current frame, whenever a single
        /// material is requested.
        /// </summary>
        public override Material MatSingle => subGraphics[Rand.Range(0, subGraphics.Length)].MatSingle;

        public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            // A null thingDef draws nothing.
            if (thingDef == null)
                return;
            
            if (subGraphics == null)
            {
                // These animation and overlay classes share this error key, so Log.ErrorOnce
                // prints only the first missing-subgraphics message among them.
                Log.ErrorOnce("Graphic_LFAnimation has no subgraphics " + thingDef, 358773633);
                return;
            }

            // Worked frame: tick 100 gives 100 / 15 = 6, and 6 % 4 = 2, so the third of four
            // subgraphics is shown.
            int curTick = Find.TickManager.TicksGame;
            int frameCounter = curTick / TicksPerFrameChange;
            int animationframe = frameCounter % subGraphics.Length;
            // Only a negative tick count could give a negative remainder here; it is logged once
            // and replaced by the first frame.
            if (animationframe < 0 || animationframe >= subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + animationframe, 7453436);
                animationframe = 0;
            }

            Graphic graphic = subGraphics[animationframe];



            Vector3 s = new Vector3(1f, 1f, 1f);
            Matrix4x4 matrix = default(Matrix4x4);
            matrix.SetTRS(loc, Quaternion.identity, s);
            // Drawn through Unity's Graphics.DrawMesh on layer 0 with MeshPool.plane10 and unit
            // scale, for this frame only.
            Graphics.DrawMesh(MeshPool.plane10, matrix, graphic.MatSingle, 0);
        }

        public override string ToString()
        {
            return $"LFAnimation(subGraphic[0]={subGraphics[0]}, count={subGraphics.Length})";
        }
    }

    //30 ticks per subgraphics
    public class Graphic_LFLoopAnimationSlow : Graphic_Collection
    {
        /// <summary>
        /// Tick 100 gives 100 / 30 = 3, so with 4 subgraphics the last one is shown; one loop takes
        /// 120 ticks.
        /// </summary>
        private const int TicksPerFrameChange = 30; //动画速度，不建议动态调整所以直接用const

        public override Material MatSingle => subGraphics[Rand.Range(0, subGraphics.Length)].MatSingle;

        public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            if (thingDef == null)
                return;

            if (subGraphics == null)
            {
                Log.ErrorOnce("Graphic_LFAnimationSlow has no subgraphics " + thingDef, 358773633);
                return;
            }

            int curTick = Find.TickManager.TicksGame;
            int frameCounter = curTick / TicksPerFrameChange;
            int animationframe = frameCounter % subGraphics.Length;
            if (animationframe < 0 || animationframe >= subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + animationframe, 7453436);
                animationframe = 0;
            }

            Graphic graphic = subGraphics[animationframe];



            Vector3 s = new Vector3(1f, 1f, 1f);
            Matrix4x4 matrix = default(Matrix4x4);
            matrix.SetTRS(loc, Quaternion.identity, s);
            // Same drawing as the 15-tick class; only the divisor above differs.
            Graphics.DrawMesh(MeshPool.plane10, matrix, graphic.MatSingle, 0);
        }

        public override string ToString()
        {
            return $"LFAnimationSlow(subGraphic[0]={subGraphics[0]}, count={subGraphics.Length})";
        }
    }

    // 8 ticks per subgraphics
    public class Graphic_LFLoopAnimationFast : Graphic_Collection
    {
        /// <summary>
        /// Tick 100 gives 100 / 8 = 12 and 12 % 4 = 0; a 4-frame loop takes 32 ticks.
        /// </summary>
        private const int TicksPerFrameChange = 8; //动画速度，不建议动态调整所以直接用const

        public override Material MatSingle => subGraphics[Rand.Range(0, subGraphics.Length)].MatSingle;


        public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
        {
            if (thingDef == null)
                return;

            if (subGraphics == null)
            {
                Log.ErrorOnce("Graphic_LFAnimationSlow has no subgraphics " + thingDef, 358773633);
                return;
            }


           
            int curTick = Find.TickManager.TicksGame;
            int frameCounter = curTick / TicksPerFrameChange;
            int animationframe = frameCounter % subGraphics.Length;
            if (animationframe < 0 || animationframe >= subGraphics.Length)
            {
                Log.ErrorOnce("Animation drawing out of range: " + animationframe, 7453436);
                animationframe = 0;
            }

            Graphic graphic = subGraphics[animationframe];



            Vector3 s = new Vector3(1f, 1f, 1f);
            Matrix4x4 matrix = default(Matrix4x4);
            matrix.SetTRS(loc, Quaternion.identity, s);
            Graphics.DrawMesh(MeshPool.plane10, matrix, graphic.MatSingle, 0);
        }

        public override string ToString()//用于调试
        {
            return $"LFAnimationSlow(subGraphic[0]={subGraphics[0]}, count={subGraphics.Length})";
        }
    }
}
