/*
 * Narrows TameUtility.CanTame: a pawn the original allows is refused when
 * LF_WorldManager.JoinLimitIsOver reports it or its def is in CommonData.DragoniaDefs. A false
 * result is never turned true.
 */
using System;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{

	[HarmonyPatch(typeof(TameUtility), "CanTame", new Type[]
	{
		typeof(Pawn)
	})]
	internal class LFHarmony_TameUtility_CanTamePatch
	{
		private static void Postfix(Pawn pawn, ref bool __result)
		{
			if (__result)
			{
				if (LF_WorldManager.JoinLimitIsOver(pawn))
				{
					__result = false;
				}
				else
				{
					if (CommonData.DragoniaDefs.Any((ThingDef x) => x == pawn.def))
					{
						__result = false;
					}
				}
			}
		}
	}
}
