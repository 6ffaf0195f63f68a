using System.Runtime.CompilerServices;
using RimWorld;
using Verse;
using System.Linq;
using Verse.AI;
using HarmonyLib;
using LostForest;
namespace LF_HarmonyPatche
{
	/// <summary>
	/// Cancelling Notify_DamageApplied stops the damage from starting a stun; the damage itself is
	/// still applied elsewhere.
	/// </summary>
	[HarmonyPatch(typeof(StunHandler), "Notify_DamageApplied")]
	internal class LFHarmony_StunResistance
	{
		private static bool Prefix(DamageInfo dinfo, StunHandler __instance)
		{
			Pawn pawn = __instance.parent as Pawn;
			bool flag = pawn == null;
			bool result;
			if (flag)
			{
				result = true;
			}
			else
			{
				// Perfect-resist defs always skip the stun.
				bool flag2 = CommonData.StunPerfectResistDefs.Any((ThingDef x) => x == pawn.def);
				if (flag2)
				{
					bool iGNImode = LostForestSettings.IGNImode;
					if (iGNImode)
					{
						Log.Message(pawn.Label + "にスタンは効かない", false);
					}
					result = false;
				}
				else
				{
					// Half-resist defs skip it on a 50% roll per damage event, so two hits give
					// about a 25% chance that both stun.
					bool flag3 = CommonData.StunHalfResistDefs.Any((ThingDef x) => x == pawn.def) && Rand.Chance(0.5f);
					if (flag3)
					{
						bool iGNImode2 = LostForestSettings.IGNImode;
						if (iGNImode2)
						{
							Log.Message(pawn.Label + "にスタンは効かない", false);
						}
						result = false;
					}
					else
					{
						// Adrenaline bursters are immune only while Hed_LFAdrenalineBurst is
						// present; without it the stun proceeds.
						bool flag4 = CommonData.AdrenalineBursterDefs.Any((ThingDef x) => x == pawn.def) && pawn.health.hediffSet != null && pawn.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFAdrenalineBurst, false);
						if (flag4)
						{
							bool iGNImode3 = LostForestSettings.IGNImode;
							if (iGNImode3)
							{
								Log.Message(pawn.Label + "にスタンは効かない", false);
							}
							result = false;
						}
						else
						{
							result = true;
						}
					}
				}
			}
			return result;
		}
	}
}
