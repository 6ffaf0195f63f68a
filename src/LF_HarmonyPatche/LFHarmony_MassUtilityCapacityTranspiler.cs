/*
 * Raises MassUtility.Capacity for pawns with CompLFCaravanBonus. The transpiler finds where local
 * 0 is stored from the pawn's body size times a constant. Right after that store it inserts a call
 * to LFMassUtilityCapacityPatch with the pawn, the explanation argument and local 0 by reference,
 * so the rest of Capacity works from the raised value.
 */
using System;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{

	[HarmonyPatch(typeof(MassUtility), "Capacity", new Type[]
	{
		typeof(Pawn),
		typeof(StringBuilder)
	})]
	internal static class LFHarmony_MassUtilityCapacityTranspiler
	{
		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
		{
			List<CodeInstruction> list = instructions.ToList<CodeInstruction>();
			int insertIndex = 0;
			for (int i = 0; i < list.Count - 3; i++)
			{
				// Matching the getter by MethodInfo equality ties the patch to Pawn.BodySize; with
				// no match, the method runs unchanged and a warning is logged.
				if (list[i].opcode == OpCodes.Callvirt && (MethodInfo)list[i].operand == typeof(Pawn).GetMethod("get_BodySize") && list[i + 1].opcode == OpCodes.Ldc_R4 && list[i + 2].opcode == OpCodes.Mul && list[i + 3].opcode == OpCodes.Stloc_0)
				{
					insertIndex = i + 4;
					break;
				}
			}
			if (insertIndex > 0)
			{
				list.InsertRange(insertIndex, new List<CodeInstruction>
				{
					new CodeInstruction(OpCodes.Ldarg_0, null),
					new CodeInstruction(OpCodes.Ldarga, 1),
					new CodeInstruction(OpCodes.Ldloca, 0),
					new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(LFHarmony_MassUtilityCapacityTranspiler), "LFMassUtilityCapacityPatch", null, null))
				});
			}
			else
			{
				Log.Warning("LFHarmony_MassUtilityCapacityTranspiler failed!", false);
			}
			return list;
		}

		// Only a positive ExtraMassCap is added, so a capacity of 35 becomes 55 with an extra 20;
		// the explanation is not extended.
		private static void LFMassUtilityCapacityPatch(Pawn p, ref StringBuilder explanation, ref float capacity)
		{
			CompLFCaravanBonus comp = p.GetComp<CompLFCaravanBonus>();
			if (comp != null && comp.Props.ExtraMassCap > 0f)
			{
				capacity += comp.Props.ExtraMassCap;
			}
		}
	}
}
