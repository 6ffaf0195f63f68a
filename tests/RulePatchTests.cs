/*
 * Tests the rules the mod lays over game systems for its own pawns: bonding, which mental states
 * and hediffs a Dragonia accepts, stun resistance, and the refusal of a job driven by
 * JobDriver_Incompatible. Each test calls the game's own entry points, such as RelationsUtility,
 * the mental state handler, AddHediff, TakeDamage and StartJob, and checks what comes back, so the
 * rules are seen from the outside.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace rjw
{
	/// <summary>
	/// A minimal driver declared in the rjw namespace, used as the driver class of the job that the
	/// refusal test starts; it reserves nothing and only waits 100 ticks.
	/// </summary>
	public class JobDriver_Incompatible : JobDriver
	{
		public override bool TryMakePreToilReservations(bool errorOnFailed) => true;

		protected override IEnumerable<Toil> MakeNewToils()
		{
			yield return Toils_General.Wait(100);
		}
	}
}

namespace LostForest.Tests
{
	public class RulePatchTests : HostTest
	{
		private static HediffDef Def(string name) => DefDatabase<HediffDef>.GetNamed(name);

		[Fact]
		public void NoBondDevelopsWithAServantDragonOrDragoniaNorAtAllWhenDisallowed()
		{
			Host.NewGame();
			Host.AllowDragonia();
			Pawn colonist = Host.Colonist(new IntVec3(3, 0, 3));
			Pawn servant = Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(5, 0, 3), Faction.OfPlayer);
			Pawn dragonia = Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(7, 0, 3), Faction.OfPlayer);
			Pawn muffalo = Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Muffalo"), new IntVec3(9, 0, 3), Faction.OfPlayer);
			// Bonds are refused with the servant dragon and with the Dragonia even at chance 1,
			// and a direct bond added to the servant is dropped with a log message.
			Assert.False(RelationsUtility.TryDevelopBondRelation(colonist, servant, 1f));
			Assert.False(RelationsUtility.TryDevelopBondRelation(colonist, dragonia, 1f));
			Assert.Empty(colonist.relations.DirectRelations);
			servant.relations.AddDirectRelation(PawnRelationDefOf.Bond, colonist);
			Assert.Empty(servant.relations.DirectRelations);
			Assert.Contains("Cannot add direct bond relation with petite servant dragon", Log.Messages);
			// DisallowPostBondRelation blocks even an ordinary muffalo bond; once the setting is
			// off again, the same call succeeds.
			LostForestSettings.DisallowPostBondRelation = true;
			Assert.False(RelationsUtility.TryDevelopBondRelation(colonist, muffalo, 1f));
			LostForestSettings.DisallowPostBondRelation = false;
			Assert.True(RelationsUtility.TryDevelopBondRelation(colonist, muffalo, 1f));
			Assert.True(muffalo.relations.DirectRelationExists(PawnRelationDefOf.Bond, colonist));
		}

		[Fact]
		public void ADragoniaResistsMentalStatesAndHediffsButInjuriesPartsBuffsAndFleshExceptions()
		{
			Host.NewGame();
			Host.AllowDragonia();
			Pawn dragonia = Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Assert.False(dragonia.mindState.mentalStateHandler.TryStartMentalState(DefDatabase<MentalStateDef>.GetNamed("Berserk")));
			Assert.False(dragonia.InMentalState);
			HediffSet set = dragonia.health.hediffSet;
			// A healthy Dragonia rejects these five outright, while it accepts an injury, an
			// implant, a missing part and the mod's own buff.
			foreach (string name in new[] { "Flu", "Anesthetic", "BloodLoss", "Malnutrition", "Hed_LFBathing" })
			{
				dragonia.health.AddHediff(Def(name));
			}
			Assert.DoesNotContain(set.hediffs, h => h.def.defName == "Flu" || h.def.defName == "Anesthetic" || h.def.defName == "BloodLoss" || h.def.defName == "Malnutrition" || h.def == LFHediffDefOf.Hed_LFBathing);
			foreach (string name in new[] { "Cut", "Implant", "MissingBodyPart", "Hed_LFGuardianPride" })
			{
				dragonia.health.AddHediff(Def(name));
			}
			Assert.Equal(4 + 2, set.hediffs.Count);

			// These are the exceptions: after a real stab wound blood loss is accepted, with food
			// at zero malnutrition is accepted, and while lying in bed for a LayDown job
			// anesthetic is accepted.
			Host.Injure<Hediff_Injury>(dragonia, "Stab", 10f);
			dragonia.health.AddHediff(Def("BloodLoss"));
			dragonia.needs.food.CurLevel = 0f;
			dragonia.health.AddHediff(Def("Malnutrition"));
			dragonia.jobs.StartJob(new Job(JobDefOf.LayDown));
			dragonia.jobs.posture = PawnPosture.LayingInBed;
			dragonia.health.AddHediff(Def("Anesthetic"));
			Assert.True(set.HasHediff(Def("BloodLoss")) && set.HasHediff(Def("Malnutrition")) && set.HasHediff(Def("Anesthetic")));
		}

		/// <summary>
		/// Hits the pawn with a stun 40 times, 31 ticks apart, and counts how many hits leave it
		/// stunned; 40 means every hit stunned it and 0 means none did.
		/// </summary>
		private static int Stuns(Pawn pawn)
		{
			int stuns = 0;
			for (int i = 0; i < 40; i++)
			{
				pawn.TakeDamage(new DamageInfo(DamageDefOf.Stun, 1f));
				stuns += pawn.stances.stunner.Stunned ? 1 : 0;
				Host.Tick(31);
			}
			return stuns;
		}

		[Fact]
		public void StunsAreResistedByDragoniaAlwaysByLefcaByHalfAndByBurstingWarriors()
		{
			Host.NewGame();
			Host.AllowDragonia();
			// With seed 7, a Dragonia is never stunned and a Lefca is stunned about half the time,
			// 10 to 30 of 40. A Glacia is stunned every time until an adrenaline burst at severity
			// 1 makes it immune.
			Rand.Seed = 7;
			Assert.Equal(0, Stuns(Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(5, 0, 5))));
			Assert.InRange(Stuns(Host.Spawn(LFPawnKindDefOf.LF_Lefca, new IntVec3(7, 0, 5))), 10, 30);
			Pawn glacia = Host.Spawn(LFPawnKindDefOf.LF_Glacia, new IntVec3(9, 0, 5));
			Assert.Equal(40, Stuns(glacia));
			glacia.health.AddHediff(LFHediffDefOf.Hed_LFAdrenalineBurst).Severity = 1f;
			Assert.Equal(0, Stuns(glacia));
		}

		[Fact]
		public void AnIncompatibleJobOnAnLFPawnIsRefused()
		{
			Host.NewGame();
			JobDef def = new JobDef { defName = "IncompatibleJob", driverClass = typeof(rjw.JobDriver_Incompatible) };
			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			// On a Foxia the job is dropped at once: a message is shown, and the pawn gets
			// anesthetic and a 600-tick cooldown stance. An ordinary colonist runs the same job.
			foxia.jobs.StartJob(new Job(def));
			Assert.Null(foxia.CurJob);
			Assert.Equal("LostForest is incompatible with that.", Messages.Recorded.Single().text);
			Assert.True(foxia.health.hediffSet.HasHediff(HediffDefOf.Anesthetic));
			Assert.Equal(600, Assert.IsType<Stance_Cooldown>(foxia.stances.curStance).ticksLeft);
			Pawn colonist = Host.Colonist(new IntVec3(7, 0, 5));
			colonist.jobs.StartJob(new Job(def));
			Assert.Equal(def, colonist.CurJobDef);
		}
	}
}
