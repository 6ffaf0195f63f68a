/*
 * Overlay that cycles through its subgraphics every 8 ticks while the thing's
 * CompNonPowerTempControl reports operatingAtHighPower, and otherwise shows the first subgraphic
 * as a still image; Building_NonPowerTempControl draws it over coolers.
 */
using System;
using RimWorld;
using Verse;
using UnityEngine;

namespace LostForest
{
	public class Graphic_OverlayEntropyReductionCooler : Graphic_Collection
	{
		public override Material MatSingle => subGraphics[Rand.Range(0, subGraphics.Length)].MatSingle;

		private const int TicksPerFrameChange = 8;

		private const int DefaultGraphic = 0;

		public override void DrawWorker(Vector3 loc, Rot4 rot, ThingDef thingDef, Thing thing, float extraRotation)
		{
			if (thingDef == null)
			{
				return;
			}
			if (subGraphics == null)
			{
				Log.ErrorOnce("Graphic_OverlayEntropyReductionCooler " + thingDef, 358773633);
				return;
			}
			CompNonPowerTempControl compNonPowerTempControl = thing.TryGetComp<CompNonPowerTempControl>(); //查询是否达到工作条件
			// A thing without the comp, or one that is idle, falls back to the static frame.
			bool animate = compNonPowerTempControl != null && compNonPowerTempControl.operatingAtHighPower;
			Graphic graphic;
			if (animate) //如果条件满足则播放动画
			{

				int ticksGame = Find.TickManager.TicksGame;
				// Tick 1000 gives 125, and with 6 subgraphics 125 % 6 = 5, the last frame.
				int frameCounter = ticksGame / TicksPerFrameChange;
				int frame = frameCounter % subGraphics.Length;
				if (frame < 0 || frame >= subGraphics.Length)
				{
					Log.ErrorOnce("Animation drawing out of range: " + frame, 7453436);
					frame = 0;
				}
				graphic = subGraphics[frame];

			}
			else //否则显示静态图片
            {
				graphic = subGraphics[DefaultGraphic];
			}

			Vector3 s = new Vector3(1f, 1f, 1f);
			Matrix4x4 matrix = default(Matrix4x4);
			matrix.SetTRS(loc, Quaternion.identity, s);
			// Drawn as an unrotated 1x1 plane at loc, so the rot and extraRotation passed in are
			// not applied.
			Graphics.DrawMesh(MeshPool.plane10, matrix, graphic.MatSingle, 0);
		}

		public override string ToString()
		{
			return $"OverlayEntropyReductionCooler(subGraphic[0]={subGraphics[0]}, count={subGraphics.Length})";
		}
	}
}
