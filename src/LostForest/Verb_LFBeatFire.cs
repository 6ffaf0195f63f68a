/*
 * A melee verb for putting out fires. The constructor builds properties with a reach of 1.42
 * cells, fires as the only targets, no warmup, a 1.1-second cooldown and animal-level
 * intelligence. A shot deals 32 extinguish damage to the fire and plays the melee attack
 * animation.
 */
using RimWorld;
using Verse;
using Verse.Sound;

namespace LostForest
{
	public class Verb_LFBeatFire : Verb
	{
		private const int DamageAmount = 32;

		public Verb_LFBeatFire()
		{
			verbProps = NativeVerbPropertiesDatabase.VerbWithCategory(VerbCategory.BeatFire);
			verbProps.category = VerbCategory.BeatFire;
			verbProps.isPrimary = false;
			verbProps.range = 1.42f;
			verbProps.noiseRadius = 3;
			verbProps.targetParams.canTargetFires = true;
			verbProps.targetParams.canTargetPawns = false;
			verbProps.targetParams.canTargetBuildings = false;
			verbProps.targetParams.mapObjectTargetsMustBeAutoAttackable = false;
			verbProps.warmupTime = 0f;
			verbProps.defaultCooldownTime = 1.1f;
			verbProps.commonality=0f;
			verbProps.minIntelligence = Intelligence.Animal;
		}
		protected override bool TryCastShot()
		{
			var fire = (Fire)currentTarget.Thing;
			var p = CasterPawn;
			// Skipped while the caster is busy or the fire spawned this very tick, and in that
			// case the shot counts as not made.
			if (p.stances.FullBodyBusy || fire.TicksSinceSpawn == 0) {
				 return false;
			}
			fire.TakeDamage(new DamageInfo(DamageDefOf.Extinguish, DamageAmount, 0f, -1f, caster));	
			p.Drawer.Notify_MeleeAttackOn(fire);
			return true;
		}
	}
}
