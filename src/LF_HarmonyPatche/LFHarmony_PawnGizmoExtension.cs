/*
 * Appends extra gizmos to Pawn.GetGizmos from four mod comps, when the pawn has them, in a fixed
 * order after the original gizmos.
 */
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
		private static void Postfix(ref IEnumerable<Gizmo> __result, Pawn __instance)
		{
			if (__result != null)
			{
				// Materializing the lazy sequence runs the original iterator once. The list then
				// replaces __result, so callers enumerate the combined gizmos, already built.
				List<Gizmo> list = __result.ToList<Gizmo>();
				CompLFGeneralPawnComp compLFGeneralPawnComp = __instance.TryGetComp<CompLFGeneralPawnComp>();
				if (compLFGeneralPawnComp != null)
				{
					// A comp the pawn lacks comes back null and is skipped; each present comp's
					// CompGetGizmosExtra is called here directly.
					foreach (Gizmo gizmo in compLFGeneralPawnComp.CompGetGizmosExtra())
					{
						list.Add(gizmo);
					}
				}
				CompLFFirstAidMastery compLFFirstAidMastery = __instance.TryGetComp<CompLFFirstAidMastery>();
				if (compLFFirstAidMastery != null)
				{
					foreach (Gizmo gizmo in compLFFirstAidMastery.CompGetGizmosExtra())
					{
						list.Add(gizmo);
					}
				}
				CompLFPureBloodOfAzureDrarr compLFPureBloodOfAzureDrarr = __instance.TryGetComp<CompLFPureBloodOfAzureDrarr>();
				if (compLFPureBloodOfAzureDrarr != null)
				{
					foreach (Gizmo gizmo in compLFPureBloodOfAzureDrarr.CompGetGizmosExtra())
					{
						list.Add(gizmo);
					}
				}
				CompLFPredatorBeastWarrior compLFPredatorBeastWarrior = __instance.TryGetComp<CompLFPredatorBeastWarrior>();
				if (compLFPredatorBeastWarrior != null)
				{
					foreach (Gizmo gizmo in compLFPredatorBeastWarrior.CompGetGizmosExtra())
					{
						list.Add(gizmo);
					}
				}
				__result = list;
			}
		}
	}
}
