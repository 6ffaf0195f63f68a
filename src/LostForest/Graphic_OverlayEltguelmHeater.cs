/*
 * Draws the heater overlay. While the thing's CompNonPowerTempControl has operatingAtHighPower
 * set, it steps to the next subgraphic every 8 ticks; otherwise it holds subgraphic 0.
 * Building_NonPowerTempControl uses it for heaters.
 */
using System;
using RimWorld;
using Verse;
using UnityEngine;

namespace LostForest
{
	public class Graphic_OverlayEltguelmHeater : Graphic_Collection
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
				Log.ErrorOnce("Graphic_OverlayEltguelmHeater " + thingDef, 358773633);
				return;
			}
			CompNonPowerTempControl compNonPowerTempControl = thing.TryGetComp<CompNonPowerTempControl>();
			// No comp, or an idle device, keeps the overlay still.
			bool animate = compNonPowerTempControl != null && compNonPowerTempControl.operatingAtHighPower;
			Graphic graphic;
			if (animate)
			{

				int ticksGame = Find.TickManager.TicksGame;
				// Tick 60 gives 60 / 8 = 7, and with 3 subgraphics 7 % 3 = 1, the second frame.
				int frameCounter = ticksGame / TicksPerFrameChange;
				int frame = frameCounter % subGraphics.Length;
				if (frame < 0 || frame >= subGraphics.Length)
				{
					Log.ErrorOnce("Animation drawing out of range: " + frame, 7453436);
					frame = 0;
				}
				graphic = subGraphics[frame];

			}
			else
			{
				graphic = subGraphics[DefaultGraphic];
			}

			Vector3 s = new Vector3(1f, 1f, 1f);
			Matrix4x4 matrix = default(Matrix4x4);
			matrix.SetTRS(loc, Quaternion.identity, s);
			// Unit scale and identity rotation, so the building's rotation does not turn the
			// overlay.
			Graphics.DrawMesh(MeshPool.plane10, matrix, graphic.MatSingle, 0);
		}

		public override string ToString()
		{
			return $"OverlayEltguelmHeater(subGraphic[0]={subGraphics[0]}, count={subGraphics.Length})";
		}
	}
}
