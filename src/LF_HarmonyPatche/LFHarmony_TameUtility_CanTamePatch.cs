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
		// Only narrows taming: once the join limit is over, or for Dragonia defs, a tameable
		// animal becomes untameable.
		private static void Postfix(Pawn pawn, ref bool __result)
		{
			bool result = __result;
			if (result)
			{
				bool flag = LF_WorldManager.JoinLimitIsOver(pawn);
				if (flag)
				{
					__result = false;
				}
				else
				{
					bool flag2 = CommonData.DragoniaDefs.Any((ThingDef x) => x == pawn.def);
					if (flag2)
					{
						__result = false;
					}
				}
			}
		}
	}
}
