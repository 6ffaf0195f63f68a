/*
 * Keeps slaughterer mental states from picking animals whose kind is in
 * CommonData.SlaughtererAvoidDefs. The transpiler inserts a call to LFSlaughtererFindAnimalPatch
 * just ahead of the instruction run that ends in ldnull, ret. That helper replaces the static
 * tmpAnimals list with a filtered copy at that point in FindAnimal.
 */
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;
using HarmonyLib;
using System.Linq;
using System.Collections.Generic;
using System.Reflection.Emit;
using LostForest;

namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(SlaughtererMentalStateUtility), "FindAnimal")]
	internal static class LFHarmony_SlaughtererFindAnimalTranspiler
	{
		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
		{
			List<CodeInstruction> list = instructions.ToList<CodeInstruction>();
			int insertIndex = 0;
			for (int i = 0; i < list.Count; i++)
			{
				// Finds the first ret preceded by ldnull, with a call three back and a static
				// field load four back; the helper is placed before that load.
				if (list[i].opcode == OpCodes.Ret && list[i - 1].opcode == OpCodes.Ldnull && list[i - 3].opcode == OpCodes.Call && list[i - 4].opcode == OpCodes.Ldsfld)
				{
					insertIndex = i - 4;
					break;
				}
			}
			if (insertIndex > 0)
			{
				list.InsertRange(insertIndex, new CodeInstruction[]
				{
					new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(LFHarmony_SlaughtererFindAnimalTranspiler), "LFSlaughtererFindAnimalPatch", null, null))
				});
			}
			else
			{
				Log.Warning("LFHarmony_SlaughtererFindAnimalTranspiler failed!", false);
			}
			return list;
		}

		private static void LFSlaughtererFindAnimalPatch()
		{
			Traverse traverse = Traverse.Create(typeof(SlaughtererMentalStateUtility)).Field("tmpAnimals");
			List<Pawn> tmpAnimals = traverse.GetValue<List<Pawn>>();
			List<Pawn> allowedAnimals = (from x in tmpAnimals
			where !CommonData.SlaughtererAvoidDefs.Any((PawnKindDef y) => y == x.kindDef)
			select x).ToList<Pawn>();
			// A new list object is stored in the field, so later reads of tmpAnimals get only the
			// allowed animals.
			traverse.SetValue(allowedAnimals);
		}
	}
}
