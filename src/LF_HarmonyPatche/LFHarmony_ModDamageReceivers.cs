/*
 * Reduces damage before it lands. A prefix on ThingWithComps.PreApplyDamage lets a comp absorb
 * small hits and cap large ones, rescaled for building and plant damage factors. For pawns, a
 * transpiler injects a helper call right after the base PreApplyDamage call. In that helper, a
 * shield hediff may reflect hostile projectile fire or soak damage into its HP, and a resistance
 * comp scales and caps the amount.
 */
using HarmonyLib;
using LostForest;
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Verse;

namespace LF_HarmonyPatche
{
	[HarmonyPatch(typeof(ThingWithComps))]
	[HarmonyPatch("PreApplyDamage")]
	class LFHarmony_PreApplyDamageTWCPatch1
	{
		private static bool Prefix(ThingWithComps __instance, ref DamageInfo dinfo, ref bool absorbed)
		{
			CompLFDamageClamperTWC compDLDC = __instance.GetComp<CompLFDamageClamperTWC>();
			if (compDLDC != null)
			{
				DamageDef damageDef = dinfo.Def;
				// Damage types in the exception list pass through untouched.
				if (!compDLDC.Props.exceptionDefs.NullOrEmpty() && compDLDC.Props.exceptionDefs.Any((DamageDef x) => x == damageDef))
				{
					return true;
				}
				// When specifiedDefs is non-empty, only the damage types it lists are clamped.
				if (!compDLDC.Props.specifiedDefs.NullOrEmpty() && !compDLDC.Props.specifiedDefs.Any((DamageDef x) => x == damageDef))
				{
					return true;
				}

				// Damage at or below the threshold is marked absorbed, and the original, which would
				// reset the flag, is skipped.
				if (compDLDC.ThreshAmount >= dinfo.Amount)
				{
					absorbed = true;
					return false;
				}
				// The limit is divided by the target's damage factor so that amount × factor stays
				// at the limit. For example, a limit of 20 with a building factor of 2 gives 10.
				if(compDLDC.LimitAmount > 0)
				{
					dinfo.SetAmount(Mathf.Min(dinfo.Amount, compDLDC.LimitAmount));
					if(__instance.def.category == ThingCategory.Building && dinfo.Def.buildingDamageFactor > 1f)
					{
						float convertedAmount = compDLDC.LimitAmount / dinfo.Def.buildingDamageFactor;
						if(dinfo.Amount > convertedAmount)
						{
							dinfo.SetAmount(convertedAmount);
						}
					}
					else if (__instance.def.category == ThingCategory.Plant && dinfo.Def.plantDamageFactor > 1f)
					{
						float convertedAmount = compDLDC.LimitAmount / dinfo.Def.plantDamageFactor;
						if (dinfo.Amount > convertedAmount)
						{
							dinfo.SetAmount(convertedAmount);
						}
					}
				}
			}
			return true;
		}
	}

	[HarmonyPatch(typeof(Pawn), "PreApplyDamage")]
	internal static class LFHarmony_PawnPreApplyDamageTranspiler
	{ // Pawn uses ThingWithComps's preapplydamage.
		private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
		{
			var codes = instructions.ToList();
			int insertIndex = 0;
			for (int i = 0; i < codes.Count; i++)
			{
				// A match yields an index of at least 1, so insertIndex 0 means the base call was
				// not found.
				if (codes[i].opcode == OpCodes.Call && (MethodInfo)codes[i].operand == typeof(ThingWithComps).GetMethod("PreApplyDamage"))
				{
					insertIndex = i + 1;
					break;
				}
			}
			if (insertIndex > 0)
			{
				// The arguments 0, 1 and 2 are the pawn, the dinfo ref and the absorbed ref,
				// matching the helper's signature; the helper therefore runs after base damage
				// processing.
				codes.InsertRange(insertIndex, new List<CodeInstruction>
					{
						new CodeInstruction(OpCodes.Ldarg_0), // Load the 'pawn' instance onto the stack
                        new CodeInstruction(OpCodes.Ldarg_1), // Load the 'dinfo' ref parameter onto the stack
                        new CodeInstruction(OpCodes.Ldarg_2), // Load the 'absorbed' ref parameter onto the stack
                        new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(LFHarmony_PawnPreApplyDamageTranspiler), nameof(LFPawnPreApplyDamagePatch))) // Call the method here
					});
			}
			else
			{
				Log.Warning("LFHarmony_PawnPreApplyDamageTranspiler failed!");
			}
			return codes;
		}
		private static void LFPawnPreApplyDamagePatch(Pawn pawn, ref DamageInfo dinfo, ref bool absorbed)
		{
			// there is no 'pawn (new paremeter) =  __instance' on transpiled method

			Hediff hediff = pawn.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFDrarrShield);

			// Reflection needs a hostile instigator, ranged damage and a weapon that fires
			// projectiles.
			bool drarrsCondition = dinfo.Instigator != null && pawn.HostileTo(dinfo.Instigator) && dinfo.Def.isRanged && dinfo.Weapon != null && dinfo.Weapon.IsWeaponUsingProjectiles;
			if (drarrsCondition)
			{
				// On a 10% roll the shield loses 10 HP, the hit is absorbed, and the weapon's
				// first default projectile is spawned at the pawn and fired back at the
				// instigator. Resistance and shield soaking are skipped.
				if (hediff != null && Rand.Chance(0.1f))
				{
					HediffComp_LFDrarrShield hediffComp_LFDrarrShield = hediff.TryGetComp<HediffComp_LFDrarrShield>();
					hediffComp_LFDrarrShield.shieldHP -= 10;
					absorbed = true;
					ThingDef thingDef = dinfo.Weapon.Verbs.FirstOrDefault(x => x.defaultProjectile != null)?.defaultProjectile;
					if (thingDef == null) return;
					Projectile projectile = (Projectile)GenSpawn.Spawn(thingDef, pawn.Position, pawn.Map);
					if (projectile == null) return;
					projectile.Launch(pawn, pawn.DrawPos, dinfo.Instigator, dinfo.Instigator, ProjectileHitFlags.IntendedTarget);
					return; // return but not CONTINUE damage loop
				}
			}
			
			if (!absorbed)
			{
				CompLFDamageResistance compLFDamageResistance = pawn.GetComp<CompLFDamageResistance>();
				if (compLFDamageResistance != null)
				{
					float limitation = compLFDamageResistance.Lim;
					if (limitation > 0)
					{
						// Example: 30 damage with Mult 0.5 and Lim 10 gives min(15, 10) = 10.
						dinfo.SetAmount(Mathf.Min(dinfo.Amount * compLFDamageResistance.Mult, limitation));
					}
					else
					{
						dinfo.SetAmount(dinfo.Amount * compLFDamageResistance.Mult);
					}
				}

				if (hediff != null)
				{
					HediffComp_LFDrarrShield hediffComp_LFDrarrShield = hediff.TryGetComp<HediffComp_LFDrarrShield>();
					// The shield takes the full amount and only the overflow passes through.
					// Example: 5 HP against 10 damage leaves HP at -5 and lets 5 through.
					hediffComp_LFDrarrShield.shieldHP -= dinfo.Amount;
					dinfo.SetAmount(hediffComp_LFDrarrShield.shieldHP >= 0 ? 0 : -hediffComp_LFDrarrShield.shieldHP);
				}

				// Amounts below 0.001 count as fully absorbed.
				if (dinfo.Amount < 0.001f)
					absorbed = true;
			}
		}
	}
}
