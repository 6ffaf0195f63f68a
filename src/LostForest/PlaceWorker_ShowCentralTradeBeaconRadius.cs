/*
 * While the building is being placed, outlines every cell within 23.9 cells of the placement
 * center, center included, as the beacon's range.
 */
using RimWorld;
using System.Linq;
using UnityEngine;
using Verse;

namespace LostForest
{
	public class PlaceWorker_ShowCentralTradeBeaconRadius : PlaceWorker
	{
		public override void DrawGhost(ThingDef def, IntVec3 center, Rot4 rot, Color ghostCol, Thing thing = null)
		{
			Map currentMap = Find.CurrentMap;
			float radius = 23.9f;//这里硬改也可以，就是比较耗费性能
			GenDraw.DrawFieldEdges(GenRadial.RadialCellsAround(center, radius, true).ToList<IntVec3>());// 画出影响范围
		}
	}
}
