/*
 * Blocks RelationsUtility.TryDevelopBondRelation whenever the mod setting forbids new bonds or the
 * animal's def is listed in CommonData.NoBondDefs; otherwise the original runs.
 */
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(RelationsUtility), "TryDevelopBondRelation")]
	internal class LFHarmony_BondCancelPatch
	{
		private static bool Prefix(Pawn humanlike, Pawn animal, float baseChance, bool __result)
		{
			bool result;
			if (LostForestSettings.DisallowPostBondRelation || CommonData.NoBondDefs.Any((ThingDef x) => x == animal.def))
			{
				__result = false;
				result = false;
			}
			else
			{
				result = true;
			}
			return result;
		}
	}
}
