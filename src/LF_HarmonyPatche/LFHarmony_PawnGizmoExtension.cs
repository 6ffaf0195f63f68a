using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using System.Collections.Generic;
using Verse.AI;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(Pawn), "GetGizmos")]
	internal class LFHarmony_PawnGizmoExtension
	{
		/// <summary>
		/// Appends the gizmos of four add-on comps after the original ones, in a fixed order. The
		/// original order is kept. A null result is left untouched.
		/// </summary>
		private static void Postfix(ref IEnumerable<Gizmo> __result, Pawn __instance)
		{
			bool flag = __result == null;
			if (!flag)
			{
				// The original result is materialised once so extra gizmos can be added to it; any
				// comp missing from this list never shows its buttons.
				List<Gizmo> list = __result.ToList<Gizmo>();
				CompLFGeneralPawnComp compLFGeneralPawnComp = __instance.TryGetComp<CompLFGeneralPawnComp>();
				bool flag2 = compLFGeneralPawnComp != null;
				if (flag2)
				{
					foreach (Gizmo item in compLFGeneralPawnComp.CompGetGizmosExtra())
					{
						list.Add(item);
					}
				}
				CompLFFirstAidMastery compLFFirstAidMastery = __instance.TryGetComp<CompLFFirstAidMastery>();
				bool flag3 = compLFFirstAidMastery != null;
				if (flag3)
				{
					foreach (Gizmo item2 in compLFFirstAidMastery.CompGetGizmosExtra())
					{
						list.Add(item2);
					}
				}
				CompLFPureBloodOfAzureDrarr compLFPureBloodOfAzureDrarr = __instance.TryGetComp<CompLFPureBloodOfAzureDrarr>();
				bool flag4 = compLFPureBloodOfAzureDrarr != null;
				if (flag4)
				{
					foreach (Gizmo item3 in compLFPureBloodOfAzureDrarr.CompGetGizmosExtra())
					{
						list.Add(item3);
					}
				}
				CompLFPredatorBeastWarrior compLFPredatorBeastWarrior = __instance.TryGetComp<CompLFPredatorBeastWarrior>();
				bool flag5 = compLFPredatorBeastWarrior != null;
				if (flag5)
				{
					foreach (Gizmo item4 in compLFPredatorBeastWarrior.CompGetGizmosExtra())
					{
						list.Add(item4);
					}
				}
				__result = list;
			}
		}
	}
}
