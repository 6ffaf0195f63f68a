/*
 * Checks the mod's animal jobs and think nodes on the test host: retreat from a threat, Foxia
 * healing of permanent injuries, beating out fires in the home area, casting a Drarr language and
 * a chance node. Each test starts a job through a gizmo, a job giver or a direct StartJob. It then
 * ticks and reads the pawn's job, position and targets, along with the messages, motes and log
 * lines the host records. Several tests use a 40-cell map so that a pawn has room to flee a dozen
 * cells.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace LostForest.Tests
{
	public class CreatureJobTests : HostTest
	{
		/// <summary>
		/// The first faction hostile to the player; pawns spawned into it count as threats.
		/// </summary>
		private static Faction Enemy => Find.FactionManager.FirstFactionOfRelation(FactionRelationKind.Hostile);

		/// <summary>
		/// Single throws unless the animal offers exactly one command with this label.
		/// </summary>
		private static Command_Action RetreatGizmo(Pawn animal) => animal.GetGizmos().OfType<Command_Action>().Single(g => g.defaultLabel == "txt_Retreat");

		[Fact]
		public void TheRetreatGizmoTakesAPlayerAnimalAwayFromItsThreat()
		{
			Host.NewGame(40);
			Pawn lefca = Host.Spawn(LFPawnKindDefOf.LF_Lefca, new IntVec3(20, 0, 20), Faction.OfPlayer);
			Pawn raider = Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), new IntVec3(17, 0, 20), Enemy);
			RetreatGizmo(lefca).action();
			Assert.Equal(LFJobDefOf.LFJob_AnimalRetreat, lefca.CurJobDef);
			// The raider stands three cells toward lower x, so the flee cell lies toward higher x
			// on the same row, twelve cells out at (32, 20).
			Assert.Equal(new IntVec3(32, 0, 20), lefca.CurJob.targetA.Cell);
			Host.Tick(20);
			// The Lefca is already on the cell after 20 ticks; TickUntilIdle then runs until the
			// job ends, and the pawn is still past x 30.
			Assert.Equal(new IntVec3(32, 0, 20), lefca.Position);
			Host.TickUntilIdle(lefca);
			Assert.True(lefca.Position.x > 30);
		}

		[Fact]
		public void WithoutAThreatCloseByATextMoteSaysSoAndNoJobStarts()
		{
			Host.NewGame(40);
			Pawn lefca = Host.Spawn(LFPawnKindDefOf.LF_Lefca, new IntVec3(20, 0, 20), Faction.OfPlayer);
			RetreatGizmo(lefca).action();
			Assert.Null(lefca.CurJob);
			// With no enemy at all, the gizmo throws one mote and gives no job.
			Assert.Equal(new[] { "txtMote_NoThreatEnoughToEscape" }, MoteMaker.ThrownTexts);
			// An enemy fifteen cells away still starts no job, and a different mote is thrown.
			Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), new IntVec3(35, 0, 20), Enemy);
			RetreatGizmo(lefca).action();
			Assert.Null(lefca.CurJob);
			Assert.Equal("txtMote_NoEnemyNearby", MoteMaker.ThrownTexts.Last());
			// A Wolvern not owned by the player offers no command gizmos at all.
			Assert.Empty(Host.Spawn(LFPawnKindDefOf.LF_Wolvern, new IntVec3(2, 0, 2)).GetGizmos().OfType<Command_Action>());
		}

		[Fact]
		public void TheRetreatJobGiverFleesFromTheLastAttackedTarget()
		{
			Host.NewGame(40);
			Pawn glacia = Host.Spawn(LFPawnKindDefOf.LF_Glacia, new IntVec3(20, 0, 20), Faction.OfPlayer);
			Pawn raider = Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), new IntVec3(20, 0, 22), Enemy);
			// Setting lastAttackedTarget is enough: one tick later the Glacia flees from the
			// raider at (20, 22) to (20, 12) and keeps the raider as targetB.
			glacia.mindState.lastAttackedTarget = raider;
			Host.Tick(1);
			Assert.Equal(LFJobDefOf.LFJob_AnimalRetreat, glacia.CurJobDef);
			Assert.Equal(new IntVec3(20, 0, 12), glacia.CurJob.targetA.Cell);
			Assert.Equal(raider, glacia.CurJob.targetB.Thing);
		}

		[Fact]
		public void AFoxiaHealsEachPermanentInjuryOfAColonistFirst()
		{
			Map map = Host.NewGame();
			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn muffalo = Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Muffalo"), new IntVec3(8, 0, 8), Faction.OfPlayer);
			Pawn colonist = Host.Colonist(new IntVec3(12, 0, 5));
			Host.Injure<Hediff_Injury>(muffalo, "Cut", 2f).permanent = true;
			Host.Injure<Hediff_Injury>(colonist, "Cut", 2f).permanent = true;
			Host.Injure<Hediff_Injury>(colonist, "Bite", 2f).permanent = true;
			// The giver is called directly, outside any think tree, so each call shows which
			// patient it picks next.
			var giver = new JobGiver_LFFoxianHealing();
			ThinkResult result = giver.TryIssueJobPackage(foxia, default(JobIssueParams));
			// The colonist is chosen over the muffalo, even though both carry a permanent cut.
			Assert.Equal(colonist, result.Job.targetA.Thing);
			foxia.jobs.StartJob(result.Job);
			Host.TickUntilIdle(foxia);
			Assert.Empty(colonist.health.hediffSet.hediffs);
			// Two messages, one per permanent injury, show that a single job heals both before it
			// ends.
			Assert.Equal(new[] { "MSG_FoxianHealingSucceeded(colonist, foxia)", "MSG_FoxianHealingSucceeded(colonist, foxia)" }, Messages.Recorded.Select(m => m.text));

			// With the colonist healed the muffalo comes next; once the muffalo is cleared the
			// giver returns no job, and after that the Foxia picks itself when it has a permanent
			// injury.
			Assert.Equal(muffalo, giver.TryIssueJobPackage(foxia, default(JobIssueParams)).Job.targetA.Thing);
			muffalo.health.RemoveHediff(muffalo.health.hediffSet.hediffs[0]);
			Assert.False(giver.TryIssueJobPackage(foxia, default(JobIssueParams)).IsValid);
			Host.Injure<Hediff_Injury>(foxia, "Cut", 2f).permanent = true;
			Assert.Equal(foxia, giver.TryIssueJobPackage(foxia, default(JobIssueParams)).Job.targetA.Thing);
			Pawn lefca = Host.Spawn(LFPawnKindDefOf.LF_Lefca, new IntVec3(3, 0, 3), Faction.OfPlayer);
			// A non-Foxia pawn gets no job and a log line instead.
			Assert.False(giver.TryIssueJobPackage(lefca, default(JobIssueParams)).IsValid);
			Assert.Contains("LFJob_FoxianHealing is unique to Foxia only.", Log.Messages);
		}

		[Fact]
		public void AMasochistMostlyRefusesTheHealing()
		{
			Host.NewGame();
			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn colonist = Host.Colonist(new IntVec3(6, 0, 5));
			colonist.story.traits.GainTrait(new Trait(LFDefOf.Masochist));
			Host.Injure<Hediff_Injury>(colonist, "Cut", 2f).permanent = true;
			// Seed 3 fixes the roll so that the masochist refuses: the one injury stays and
			// exactly one failure message is recorded.
			UnityEngine.Random.InitState(3);
			foxia.jobs.StartJob(new Job(LFJobDefOf.LFJob_FoxianHealing, colonist));
			Host.TickUntilIdle(foxia);
			Assert.Single(colonist.health.hediffSet.hediffs);
			Assert.Equal("MSG_FoxianHealingFailedBecauseOfTrait(colonist, foxia)", Messages.Recorded.Single().text);
		}

		[Fact]
		public void AnAnimalWithTheCompBeatsOutAFireInTheHomeArea()
		{
			Map map = Host.NewGame();
			Pawn wolvern = Host.Spawn(LFPawnKindDefOf.LF_Wolvern, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Fire fire = (Fire)Host.Spawn(ThingDefOf.Fire, new IntVec3(12, 0, 9));
			Host.Tick(60);
			// A fire outside the home area draws no job, even after 60 ticks.
			Assert.Null(wolvern.CurJob);
			map.areaManager.Home[fire.Position] = true;
			Host.Tick(60);
			Assert.Equal(LFJobDefOf.LFJob_AnimalBeatFire, wolvern.CurJobDef);
			// Counts only the ticks in which the fire shrank; on each such tick the drop must be
			// 0.32 and the Wolvern must be in a 66-tick melee cooldown.
			int strikes = 0;
			// Three strikes leave 0.04 of the fire; the fourth puts it out.
			while (!fire.Destroyed)
			{
				float size = fire.fireSize;
				Host.Tick(1);
				if (fire.fireSize < size)
				{
					strikes++;
					Assert.Equal(0.32f, size - fire.fireSize, 3);
					Stance_Cooldown cooldown = Assert.IsType<Stance_Cooldown>(wolvern.stances.curStance);
					Assert.Equal(66, cooldown.ticksLeft);
				}
			}
			Assert.Equal(3, strikes);
			// The fire was the last melee target drawn, and one tick after it is destroyed the job
			// has ended.
			Assert.Equal(fire, wolvern.Drawer.lastMeleeAttackTarget);
			Host.Tick(1);
			Assert.Null(wolvern.CurJob);
		}

		[Fact]
		public void TheDrarrCastWalksWaitsAndRepeatsAndFailsWithoutCompTalkingOrLanguage()
		{
			Host.NewGame();
			Host.AllowDragonia();
			Pawn dragonia = Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn target = Host.Colonist(new IntVec3(9, 0, 5));
			dragonia.jobs.StartJob(new Job(LFJobDefOf.LFJob_CastDrarrLanguage, target));
			// Without a chosen casting language, the job ends on the first tick.
			Host.Tick(1);
			Assert.Null(dragonia.CurJob);
			dragonia.GetComp<CompLFPureBloodOfAzureDrarr>().castingLanguage = DrarrLanguages.Cocytus;
			dragonia.jobs.StartJob(new Job(LFJobDefOf.LFJob_CastDrarrLanguage, target));
			Host.Tick(200);
			// Within 200 ticks the Dragonia has walked onto the target's cell, two progress bars
			// show on the target, and the job is still running.
			Assert.Equal(target.Position, dragonia.Position);
			Assert.Equal(2, ToilEffects.ProgressBars.Count(t => t.Thing == target));
			Assert.Equal(LFJobDefOf.LFJob_CastDrarrLanguage, dragonia.CurJobDef);
			// Dropping talking capacity to 0 ends the job on the next tick.
			dragonia.health.capacities.levels[PawnCapacityDefOf.Talking] = 0f;
			Host.Tick(1);
			Assert.Null(dragonia.CurJob);

			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(2, 0, 2), Faction.OfPlayer);
			foxia.jobs.StartJob(new Job(LFJobDefOf.LFJob_CastDrarrLanguage, target));
			// A Foxia has no Drarr comp, and its job does not start even before any tick.
			Assert.Null(foxia.CurJob);
		}

		private class GiveWait : ThinkNode_JobGiver
		{
			/// <summary>
			/// Always gives a wait job, so the chance node's result depends only on its own roll.
			/// </summary>
			protected override Job TryGiveJob(Pawn pawn) => new Job(JobDefOf.Wait);
		}

		[Fact]
		public void TheChanceNodeTriesItsChildrenOncePerMtbOnASeededRoll()
		{
			Host.NewGame(10);
			Pawn muffalo = Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Muffalo"), new IntVec3(5, 0, 5));
			// DeepCopy lets subNodes be replaced without changing the Foxia def's tree; the copy
			// is then run on a muffalo.
			ThinkNode node = LFPawnKindDefOf.LF_Foxia.race.race.thinkTreeMain.thinkRoot.subNodes.OfType<ThinkNode_LFChancePerHour_Controllable>().Single().DeepCopy();
			node.subNodes = new System.Collections.Generic.List<ThinkNode> { new GiveWait() };
			int jobs = 0;
			for (int hour = 0; hour < 40; hour++)
			{
				bool given = node.TryIssueJobPackage(muffalo, default(JobIssueParams)).IsValid;
				// A second call right away gives nothing.
				Assert.False(node.TryIssueJobPackage(muffalo, default(JobIssueParams)).IsValid);
				muffalo.mindState.thinkData.Clear();
				// Clearing thinkData lets the node roll again, and it returns the same result as
				// the first call, so the roll is seeded rather than drawn fresh.
				Assert.Equal(given, node.TryIssueJobPackage(muffalo, default(JobIssueParams)).IsValid);
				jobs += given ? 1 : 0;
				// Each pass advances 10000 ticks in all; one tick short of that, the node still
				// gives nothing.
				Host.Tick(9999);
				Assert.False(node.TryIssueJobPackage(muffalo, default(JobIssueParams)).IsValid);
				Host.Tick(1);
			}
			// Across 40 passes the roll must succeed at least once and fail at least once.
			Assert.InRange(jobs, 1, 39);
		}
	}
}
