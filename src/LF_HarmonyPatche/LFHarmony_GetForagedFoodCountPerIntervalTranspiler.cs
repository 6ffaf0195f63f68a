/*
 * Rewrites ForagedFoodPerDayCalculator.GetForagedFoodCountPerInterval so that caravan pawns with
 * CompLFCaravanBonus add extra foraged food. The transpiler finds a fixed instruction pattern and
 * inserts, just before it, a call to LFGetForagedFoodCountPerIntervalPatch. That call receives the
 * pawn list and references to the explanation argument and two locals, so the bonus is added
 * before the count is copied and divided.
 */
using System;
using System.Runtime.CompilerServices;
using RimWorld;
using RimWorld.Planet;
using Verse;
using System.Linq;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Text;
using HarmonyLib;
using LostForest;

namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(ForagedFoodPerDayCalculator), "GetForagedFoodCountPerInterval", new Type[]
	{
		typeof(List<Pawn>),
		typeof(BiomeDef),
		typeof(Faction),
		typeof(StringBuilder)
	})]
	internal static class LFHarmony_GetForagedFoodCountPerIntervalTranspiler
	{
		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
		{
			List<CodeInstruction> list = instructions.ToList<CodeInstruction>();
			int insertIndex = 0;
			for (int i = 0; i < list.Count - 6; i++)
			{
				// The pattern is ldloc.1, stloc.3, ldloc.1, ldc.r4, div, stloc.1, ldarg.3.
				// Inserting at its start lets the helper change local 1 before it is copied into
				// local 3 and divided.
				if (list[i].opcode == OpCodes.Ldloc_1 && list[i + 1].opcode == OpCodes.Stloc_3 && list[i + 2].opcode == OpCodes.Ldloc_1 && list[i + 3].opcode == OpCodes.Ldc_R4 && list[i + 4].opcode == OpCodes.Div && list[i + 5].opcode == OpCodes.Stloc_1 && list[i + 6].opcode == OpCodes.Ldarg_3)
				{
					insertIndex = i;
					break;
				}
			}
			if (insertIndex > 0)
			{
				// The pushed slots must match the helper's parameter order and types: arg 0 for
				// pawns, arg 3 for explanation, local 1 as a float and local 2 as a bool.
				list.InsertRange(insertIndex, new List<CodeInstruction>
				{
					new CodeInstruction(OpCodes.Ldarg_0, null),
					new CodeInstruction(OpCodes.Ldarga, 3),
					new CodeInstruction(OpCodes.Ldloca, 1),
					new CodeInstruction(OpCodes.Ldloca, 2),
					new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(LFHarmony_GetForagedFoodCountPerIntervalTranspiler), "LFGetForagedFoodCountPerIntervalPatch", null, null))
				});
			}
			else
			{
				// If the pattern isn't found, the method is returned unchanged and only this
				// warning shows.
				Log.Warning("LFHarmony_GetForagedFoodCountPerIntervalTranspiler failed!", false);
			}
			return list;
		}

		// Adds each pawn's ExtraForage when it is positive and sets bonusAdded. For example,
		// bonuses of 0.5 and 1.25 raise foodCount by 1.75 and append lines ending in +0.5 and
		// +1.25.
		private static void LFGetForagedFoodCountPerIntervalPatch(List<Pawn> pawns, ref StringBuilder explanation, ref float foodCount, ref bool bonusAdded)
		{
			int i = 0;
			int count = pawns.Count;
			while (i < count)
			{
				Pawn pawn = pawns[i];
				float extraForage = 0f;
				CompLFCaravanBonus comp;
				if ((comp = pawn.GetComp<CompLFCaravanBonus>()) != null)
				{
					extraForage = comp.Props.ExtraForage;
				}
				if (extraForage > 0f)
				{
					foodCount += extraForage;
					bonusAdded = true;
					if (explanation != null)
					{
						explanation.AppendLine();
						explanation.Append("  - " + pawn.LabelShortCap + ": +" + extraForage.ToString("0.##"));
					}
				}
				i++;
			}
		}
	}
}
