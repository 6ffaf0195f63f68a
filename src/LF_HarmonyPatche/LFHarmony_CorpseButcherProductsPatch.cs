/*
 * After a corpse's butcher products are made, logs a line naming the butcher and the dead pawn's
 * def when that def is in CommonData.ButcherWorseDefs; the products themselves are left unchanged.
 */
using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using RimWorld;
using Verse;
using System.Linq;
using LostForest;

namespace LF_HarmonyPatche
{

	[HarmonyPatch(typeof(Corpse), "ButcherProducts", new Type[]
	{
		typeof(Pawn),
		typeof(float)
	})]
	internal class LFHarmony_CorpseButcherProductsPatch
	{
		private static void Postfix(Pawn butcher, float efficiency, Corpse __instance)
		{
			if (CommonData.ButcherWorseDefs.Any((ThingDef x) => x == __instance.InnerPawn.def))
			{
				Log.Message(string.Concat(new object[]
				{
					butcher,
					" butchered ",
					__instance.InnerPawn.def,
					"... Elder forest will show a strong displeasure to you."
				}), false);
			}
		}
	}
}
