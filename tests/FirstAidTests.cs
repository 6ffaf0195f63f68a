/*
 * Checks the first aid ability: the gizmo's cooldown and targeting, the job that walks to a
 * patient and tends every injury, the failure reasons from GetFirstAidAction, and how tend quality
 * depends on the healer's tier, the bed and the room. Before any aid, the tests tick past the
 * cooldown a freshly spawned or game-start pawn shows.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace LostForest.Tests
{
	public class FirstAidTests : HostTest
	{
		/// <summary>
		/// Single works because each pawn used with it here offers exactly one targeting command.
		/// </summary>
		private static Command_Target AidGizmo(Pawn doctor) => doctor.GetGizmos().OfType<Command_Target>().Single();

		[Fact]
		public void TheGizmoSendsTheDoctorWhoTendsWithTheTiersQualityUntilNothingNeedsTending()
		{
			Map map = Host.NewGame();
			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn patient = Host.Colonist(new IntVec3(12, 0, 5));
			Hediff cut = Host.Injure<Hediff_Injury>(patient, "Cut", 5f);
			Hediff bite = Host.Injure<Hediff_Injury>(patient, "Bite", 3f);
			// A freshly spawned Foxia must wait out a cooldown, and 2700 ticks are enough.
			Assert.True(AidGizmo(foxia).disabled);
			Host.Tick(2700);
			Command_Target gizmo = AidGizmo(foxia);
			Assert.False(gizmo.disabled);
			// The icon names tier 4, the Expert tier a Foxia gets.
			Assert.Equal("FirstAid_4_Expert", gizmo.icon.name);
			// The validator accepts the injured colonist and refuses the doctor itself.
			Assert.True(gizmo.targetingParams.validator(patient));
			Assert.False(gizmo.targetingParams.validator(foxia));
			Find.Selector.Select(foxia);
			// With the Foxia selected, the action starts the first aid job, and the doctor offers
			// a cancel gizmo while the job runs.
			gizmo.action(patient);
			Assert.Equal(LFJobDefOf.LFJob_FirstAid, foxia.CurJobDef);
			Assert.Equal("DesignatorCancel", foxia.GetGizmos().OfType<Command_Action>().Single(g => g.defaultLabel == "DesignatorCancel").defaultLabel);
			Host.TickUntilIdle(foxia);
			// Both injuries get tier 4's 0.7 quality and count as two tends; afterwards the doctor
			// stands within 1.5 cells of the patient and the gizmo shows a 45.0 cooldown.
			Assert.Equal(0.7f, cut.TryGetComp<HediffComp_TendDuration>().tendQuality, 3);
			Assert.Equal(0.7f, bite.TryGetComp<HediffComp_TendDuration>().tendQuality, 3);
			Assert.False(patient.health.HasHediffsNeedingTend());
			Assert.True(foxia.Position.InHorDistOf(patient.Position, 1.5f));
			Assert.Equal(2f, patient.records.GetValue(RecordDefOf.TimesTendedTo));
			Assert.Equal("txt_SkillNeedCoolDown(45.0)", AidGizmo(foxia).disabledReason);
		}

		[Fact]
		public void TheCancelGizmoEndsTheJob()
		{
			Host.NewGame();
			// Ticking 5400 first puts the game past the cooldown a tier 2 pawn shows at the start.
			Host.Tick(5400);
			Pawn lefca = Host.Spawn(LFPawnKindDefOf.LF_Lefca, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn patient = Host.Colonist(new IntVec3(20, 0, 5));
			Host.Injure<Hediff_Injury>(patient, "Cut", 5f);
			// GetFirstAidAction returns the order as a delegate, which is invoked here at once.
			CompLFFirstAidMastery.GetFirstAidAction(lefca, patient, out string failStr)();
			Host.Tick(3);
			// Cancelling mid-walk clears the job and plays the cancel sound.
			lefca.GetGizmos().OfType<Command_Action>().Single(g => g.defaultLabel == "DesignatorCancel").action();
			Assert.Null(lefca.CurJob);
			Assert.Contains(SoundDefOf.Designate_Cancel, Verse.Sound.SoundStarter.Played);
		}

		[Fact]
		public void TiersFollowTheRaceAndTheTargetIsChecked()
		{
			Map map = Host.NewGame();
			// Foxia is tier 4; Lefca, Wolvern and the servant dragon are tier 2.
			Assert.Equal(new[] { 4, 2, 2, 2 }, new[] { LFPawnKindDefOf.LF_Foxia, LFPawnKindDefOf.LF_Lefca, LFPawnKindDefOf.LF_Wolvern, LFPawnKindDefOf.LF_PetiteServantDragon }
				.Select((k, i) => Host.Spawn(k, new IntVec3(2 + i, 0, 2), Faction.OfPlayer).GetComp<CompLFFirstAidMastery>().MasteryLv));
			Pawn wolvern = map.mapPawns.AllPawnsSpawned.First(p => p.def == LFDefOf.LF_Wolvern);
			Pawn patient = Host.Colonist(new IntVec3(10, 0, 10));
			Pawn other = Host.Colonist(new IntVec3(14, 0, 10));
			// On each failure the call returns null and sets a reason; the cases cover cooldown, a
			// doctor without the comp, a patient with nothing to tend, a reserved patient and an
			// unreachable one. Name and text are joined without a space.
			Assert.Null(CompLFFirstAidMastery.GetFirstAidAction(wolvern, patient, out string fail));
			Assert.Equal("FirstAid skill need cooldown", fail);
			Host.Tick(5400);
			Assert.Null(CompLFFirstAidMastery.GetFirstAidAction(other, patient, out fail));
			Assert.Equal(other.LabelShort + "has no FirstAidComp", fail);
			Assert.Null(CompLFFirstAidMastery.GetFirstAidAction(wolvern, patient, out fail));
			Assert.Equal("colonistdoes not need firstaid", fail);
			Host.Injure<Hediff_Injury>(patient, "Cut", 5f);
			other.Reserve(patient, new Job(JobDefOf.Wait));
			Assert.Null(CompLFFirstAidMastery.GetFirstAidAction(wolvern, patient, out fail));
			Assert.Equal("Reserved", fail);
			map.reservationManager.ReleaseAllClaimedBy(other);
			foreach (IntVec3 c in GenAdj.CellsAdjacent8Way(patient.Position).Concat(new[] { patient.Position }))
			{
				// Deep water on the patient's cell and on all eight cells around it leaves no
				// path, which gives NoPath.
				map.terrainGrid.SetTerrain(c, TerrainDefOf.WaterDeep);
			}
			Assert.Null(CompLFFirstAidMastery.GetFirstAidAction(wolvern, patient, out fail));
			Assert.Equal("NoPath", fail);
		}

		[Fact]
		public void QualityAllowsForTheRoomTheBedAndSelfTreatment()
		{
			Map map = Host.NewGame();
			Host.Tick(5400);
			Pawn lefca = Host.Spawn(LFPawnKindDefOf.LF_Lefca, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn patient = Host.Colonist(new IntVec3(6, 0, 5));
			Thing bed = Host.Spawn(DefDatabase<ThingDef>.GetNamed("Bed"), patient.Position);
			patient.jobs.StartJob(new Job(JobDefOf.LayDown, bed));
			// Posture is set by hand so that the patient counts as lying in the bed.
			patient.jobs.posture = PawnPosture.LayingInBed;
			Hediff stab = Host.Injure<Hediff_Injury>(patient, "Stab", 5f);
			map.room.stats[RoomStatDefOf.Cleanliness] = 2f;
			Find.Selector.Select(lefca);
			AidGizmo(lefca).action(patient);
			Host.TickUntilIdle(lefca);
			// The expected value is (0.3 + 0.1) × 1.1 = 0.44, with the patient in bed and a room
			// cleanliness of 2.
			Assert.Equal((0.3f + 0.1f) * 1.1f, stab.TryGetComp<HediffComp_TendDuration>().tendQuality, 3);

			patient.jobs.posture = PawnPosture.Standing;
			Hediff cut = Host.Injure<Hediff_Injury>(patient, "Cut", 5f);
			map.room.stats[RoomStatDefOf.Cleanliness] = -2f;
			JobDriver_LFFirstAid.DoFirstAid(lefca, patient);
			// Standing at cleanliness −2 gives 0.3 × 0.7 = 0.21, and the direct DoFirstAid call
			// stamps LastAidTick with the current tick.
			Assert.Equal(0.3f * 0.7f, cut.TryGetComp<HediffComp_TendDuration>().tendQuality, 3);
			Assert.Equal(Find.TickManager.TicksGame, lefca.GetComp<CompLFFirstAidMastery>().LastAidTick);

			map.room.stats[RoomStatDefOf.Cleanliness] = 0f;
			Hediff bite = Host.Injure<Hediff_Injury>(lefca, "Bite", 5f);
			// Treating oneself at cleanliness 0 also gives 0.21 and additionally sets
			// lastSelfTendTick.
			JobDriver_LFFirstAid.DoFirstAid(lefca, lefca);
			Assert.Equal(0.3f * 0.7f, bite.TryGetComp<HediffComp_TendDuration>().tendQuality, 3);
			Assert.Equal(Find.TickManager.TicksGame, lefca.mindState.lastSelfTendTick);
		}
	}
}
