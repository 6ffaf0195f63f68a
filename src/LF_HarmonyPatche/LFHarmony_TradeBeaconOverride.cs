/*
 * Gives the central trade beacon a wider tradeable area and no automatic stockpile. When the cell
 * holds that beacon, the cells prefix refills vanilla's shared static list and skips the vanilla
 * method. The list gets every cell within 23.9 of the position, drawn from up to 48 passable
 * regions reachable from the beacon's region. Other beacons fall through to vanilla.
 */
using HarmonyLib;
using LostForest;
using RimWorld;
using System.Collections.Generic;
using Verse;

namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(Building_OrbitalTradeBeacon), "TradeableCellsAround")]
	internal class LFHarmony_TradeableCellsAroundPatch
	{
		private static bool Prefix(IntVec3 pos, Map map, ref List<IntVec3> __result)
		{
			if (pos.GetFirstThing(map, LFDefOf.LF_CentralTradeBeacon) != null)
			{
				// The static list is shared and reused, so it is cleared before refilling. The
				// same list object is stored back and also returned.
				Traverse fieldTradeableCells = Traverse.Create(typeof(Building_OrbitalTradeBeacon)).Field("tradeableCells");
				List<IntVec3> tradeableCells = (List<IntVec3>)fieldTradeableCells.GetValue();
				tradeableCells.Clear();
				
				Region region = pos.GetRegion(map, RegionType.Set_Passable);
				RegionTraverser.BreadthFirstTraverse(region, (Region from, Region r) => true, delegate (Region r)
				{
					foreach (IntVec3 c in r.Cells)
					{
						if (c.InHorDistOf(pos, 23.9f))
						{
							tradeableCells.Add(c);
						}
					}
					// Returning false keeps the traversal going until the 48-region limit.
					return false;
				}, 48, RegionType.Set_Passable);

				fieldTradeableCells.SetValue(tradeableCells);
				__result = tradeableCells;
				return false;
			}
			return true;
		}
	}

	[HarmonyPatch(typeof(Building_OrbitalTradeBeacon), "MakeMatchingStockpile")]
	internal class LFHarmony_MakeMatchingStockpilePatch
	{
		private static bool Prefix(Building_OrbitalTradeBeacon __instance)
		{
			// The central beacon never creates a matching stockpile.
			if (__instance.def == LFDefOf.LF_CentralTradeBeacon)
			{
				return false;
			}
			return true;
		}
	}
}
