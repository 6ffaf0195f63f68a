/*
 * Checks damage handling on the test host: a shield hediff that soaks hits and sometimes reflects
 * them, a resistance that halves and then caps a Dragonia's injuries, a clamper on a building, and
 * the shield's regeneration, timeout and merging. Results are read as summed injury severity,
 * remaining shield HP or hit points.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace LostForest.Tests
{
	public class DamageTests : HostTest
	{
		/// <summary>
		/// Sums injury severities, so the total adds up across successive hits.
		/// </summary>
		private static float Injuries(Pawn pawn) => pawn.health.hediffSet.hediffs.OfType<Hediff_Injury>().Sum(h => h.Severity);

		[Fact]
		public void TheDrarrShieldSoaksDamageAndSometimesReflectsAHostileProjectile()
		{
			Host.NewGame();
			Pawn colonist = Host.Colonist(new IntVec3(5, 0, 5));
			Pawn raider = Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), new IntVec3(15, 0, 5), Find.FactionManager.FirstFactionOfRelation(FactionRelationKind.Hostile));
			HediffComp_LFDrarrShield shield = colonist.health.AddHediff(LFHediffDefOf.Hed_LFDrarrShield).TryGetComp<HediffComp_LFDrarrShield>();
			colonist.TakeDamage(new DamageInfo(DamageDefOf.Stab, 30f));
			// A 30 stab leaves 50 shield HP and no injury; the next hit of 60 meets only 50, so 60
			// − 50 = 10 reaches the colonist.
			Assert.Equal(50f, shield.shieldHP);
			Assert.Equal(0f, Injuries(colonist));
			colonist.TakeDamage(new DamageInfo(DamageDefOf.Stab, 60f));
			Assert.Equal(10f, Injuries(colonist));

			colonist.health.RemoveHediff(shield.parent);
			shield = colonist.health.AddHediff(LFHediffDefOf.Hed_LFDrarrShield).TryGetComp<HediffComp_LFDrarrShield>();
			// Finds the first seed whose first Rand.Value is below 0.1, then sets that seed again
			// so the roll inside TakeDamage repeats the value and the reflection case occurs.
			int seed = 0;
			do
			{
				Rand.Seed = ++seed;
			}
			while (Rand.Value >= 0.1f);
			Rand.Seed = seed;
			colonist.TakeDamage(new DamageInfo(DefDatabase<DamageDef>.GetNamed("Bullet"), 9f, 0f, -1f, raider, null, DefDatabase<ThingDef>.GetNamed("Gun_Rifle")));
			Assert.Equal(70f, shield.shieldHP);
			// The reflected projectile aims back at the raider with the colonist as launcher, and
			// 10 ticks later it deals the raider the full 9.
			Projectile bullet = Find.CurrentMap.listerThings.AllThings.OfType<Projectile>().Single();
			Assert.Equal(raider, bullet.intendedTarget.Thing);
			Assert.Equal(colonist, bullet.Launcher);
			Host.Tick(10);
			Assert.Equal(9f, Injuries(raider));
		}

		[Fact]
		public void DamageResistanceScalesThenCapsAPawnsDamage()
		{
			Host.NewGame();
			Host.AllowDragonia();
			Pawn dragonia = Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(5, 0, 5));
			dragonia.GetComp<CompLFPureBloodOfAzureDrarr>().WardEnabled = false;
			dragonia.TakeDamage(new DamageInfo(DamageDefOf.Stab, 20f));
			// 20 becomes 10; 200 adds only 40 more for a total of 50, so the halved 100 is capped
			// at 40.
			Assert.Equal(10f, Injuries(dragonia));
			dragonia.TakeDamage(new DamageInfo(DamageDefOf.Stab, 200f));
			Assert.Equal(50f, Injuries(dragonia));
		}

		[Fact]
		public void TheClamperIgnoresSmallHitsAndCapsTheRestAllowingForTheBuildingFactor()
		{
			Host.NewGame();
			Thing sapling = Host.Spawn(LFDefOf.LF_HolyWoodSapling, new IntVec3(5, 0, 5));
			// A 5 hit leaves the sapling at 100, while a 50 stab and a 50 bomb each cost exactly
			// 30.
			sapling.TakeDamage(new DamageInfo(DamageDefOf.Stab, 5f));
			Assert.Equal(100, sapling.HitPoints);
			sapling.TakeDamage(new DamageInfo(DamageDefOf.Stab, 50f));
			Assert.Equal(70, sapling.HitPoints);
			sapling.TakeDamage(new DamageInfo(DefDatabase<DamageDef>.GetNamed("Bomb"), 50f));
			Assert.Equal(40, sapling.HitPoints);
		}

		[Fact]
		public void TheShieldHediffRegeneratesTimesOutMergesAndPlaysItsBreakSound()
		{
			Host.NewGame();
			Pawn colonist = Host.Colonist(new IntVec3(5, 0, 5));
			Hediff hediff = colonist.health.AddHediff(LFHediffDefOf.Hed_LFDrarrShield);
			HediffComp_LFDrarrShield shield = hediff.TryGetComp<HediffComp_LFDrarrShield>();
			shield.shieldHP = 40f;
			Host.Tick(10);
			// From 40 the shield regains 5 in 10 ticks, or 0.5 per tick, and it holds at 80 by
			// tick 480 while its timer has run from 900 down to 420.
			Assert.Equal(45f, shield.shieldHP, 3);
			Host.Tick(470);
			Assert.Equal(420, shield.ticksToDisappear);
			Assert.Equal(80f, shield.shieldHP, 3);
			Hediff second = HediffMaker.MakeHediff(LFHediffDefOf.Hed_LFDrarrShield, colonist);
			colonist.health.AddHediff(second);
			// Adding a second shield merges it into the first, leaving one hediff and resetting
			// the timer to 900.
			Assert.Single(colonist.health.hediffSet.hediffs);
			Assert.Equal(900, shield.ticksToDisappear);
			Host.Tick(899);
			// Nothing has played at tick 899 of the new timer; the 900th tick removes the shield
			// and plays the break sound.
			Assert.DoesNotContain(SoundDefOf.EnergyShield_Broken, Verse.Sound.SoundStarter.Played);
			Host.Tick(1);
			Assert.Empty(colonist.health.hediffSet.hediffs);
			Assert.Contains(SoundDefOf.EnergyShield_Broken, Verse.Sound.SoundStarter.Played);
		}
	}
}
