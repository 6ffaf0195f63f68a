/*
 * Drives creature abilities and health hediffs through the test host. Each test starts a new game,
 * spawns a kind, advances ticks and reads hediff severities, comp fields, gizmo state and recorded
 * output. Ticks are the only clock, so every asserted value depends on how many ticks have run
 * since the spawn or the last action.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Xunit;

namespace LostForest.Tests
{
	public class CreatureHealthTests : HostTest
	{
		/// <summary>
		/// Finds the burst toggle by label prefix because, while the burst runs, the label becomes
		/// an active label with a percentage; Single throws if the pawn offers none or several.
		/// </summary>
		private static Command_Action Burst(Pawn pawn) => pawn.GetGizmos().OfType<Command_Action>().Single(g => g.defaultLabel.StartsWith("txt_Skill_AdrenalineBurst"));

		/// <summary>
		/// Returns 0 when the pawn lacks the hediff, so a removed hediff and a zero severity read
		/// the same.
		/// </summary>
		private static float Severity(Pawn pawn, HediffDef def) => pawn.health.hediffSet.GetFirstHediffOfDef(def)?.Severity ?? 0f;

		[Fact]
		public void TheAdrenalineBurstGrowsToFullThenCoolsAndTheGizmoWaits()
		{
			Host.NewGame();
			Pawn glacia = Host.Spawn(LFPawnKindDefOf.LF_Glacia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			// Right after spawning, the burst is still on cooldown.
			Assert.Equal("txt_SkillNeedCoolDown(10.0)", Burst(glacia).disabledReason);
			Host.Tick(750);
			// By tick 750 the cooldown is over, and with the burst off the metabolic saving hediff
			// has reached 0.15.
			Assert.Equal(0.15f, Severity(glacia, LFHediffDefOf.Hed_LFMetabolicSaving), 3);
			Assert.False(Burst(glacia).disabled);
			Assert.Equal("AdrenalineBurst_ToggleOFF_Glacia", Burst(glacia).icon.name);
			// Toggling on replaces metabolic saving with the burst, which reads 0.05 after 500
			// ticks.
			Burst(glacia).action();
			Host.Tick(500);
			Assert.Equal(0f, Severity(glacia, LFHediffDefOf.Hed_LFMetabolicSaving));
			Assert.Equal(0.05f, Severity(glacia, LFHediffDefOf.Hed_LFAdrenalineBurst), 3);
			Assert.Equal("txt_Skill_AdrenalineBurst_ActiveLabel(5%)", Burst(glacia).defaultLabel);
			// From 0.05, nineteen 250-tick steps of 0.05 each reach the top: 0.05 + 19 × 0.05 = 1.
			Host.Tick(250 * 19);
			Assert.Equal(1f, Severity(glacia, LFHediffDefOf.Hed_LFAdrenalineBurst), 3);
			Assert.Equal("txt_Skill_AdrenalineBurst_Overheated", Burst(glacia).disabledReason);
			// Once overheated the severity falls: seven 250-tick steps down to 0.825 means 0.025
			// per step, since 1 − 7 × 0.025 = 0.825.
			Host.Tick(250 * 7);
			Assert.Equal(0.825f, Severity(glacia, LFHediffDefOf.Hed_LFAdrenalineBurst), 3);
			Host.Tick(500);
			Assert.False(glacia.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFAdrenalineBurst));
			// With the burst hediff gone, the gizmo no longer carries a disabled reason.
			Assert.Null(Burst(glacia).disabledReason);
		}

		[Fact]
		public void TurningTheBurstOffEarlyRemovesItAndStartsTheCooldownAndOtherRacesHaveNone()
		{
			Host.NewGame();
			Pawn flammelia = Host.Spawn(LFPawnKindDefOf.LF_Flammelia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Host.Tick(750);
			Burst(flammelia).action();
			Host.Tick(750);
			// After 750 ticks on, the burst reads 0.1, matching the Glacia rate of 0.05 at 500
			// ticks.
			Assert.Equal(0.1f, Severity(flammelia, LFHediffDefOf.Hed_LFAdrenalineBurst), 3);
			// A second call on the same gizmo turns the burst off at once, with no tick between,
			// and restarts the 10.0 cooldown.
			Burst(flammelia).action();
			Assert.False(flammelia.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFAdrenalineBurst));
			Assert.Equal("txt_SkillNeedCoolDown(10.0)", Burst(flammelia).disabledReason);

			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(8, 0, 5), Faction.OfPlayer);
			// The comp is built by hand on a Foxia; it logs that it serves only Glacia or
			// Flammelia and yields no gizmos.
			var comp = new CompLFPredatorBeastWarrior { parent = foxia };
			comp.Initialize(new CompProperties_LFPredatorBeastWarrior());
			Assert.Empty(comp.CompGetGizmosExtra());
			Assert.Contains("CompLFBeastHumanWarrior is specific for Glacia or Flammelia.", Log.Messages);
		}

		[Fact]
		public void TheWardAbsorbsHitsBreaksRedeploysAndRecovers()
		{
			Host.NewGame();
			Host.AllowDragonia();
			Pawn dragonia = Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			CompLFPureBloodOfAzureDrarr comp = dragonia.GetComp<CompLFPureBloodOfAzureDrarr>();
			// The 10-point stab is taken wholly by the ward, which drops to 50 and leaves no
			// injury.
			dragonia.TakeDamage(new DamageInfo(DamageDefOf.Stab, 10f));
			Assert.Equal(50f, comp.DrarrWardHP);
			Assert.DoesNotContain(dragonia.health.hediffSet.hediffs, h => h is Hediff_Injury);
			// The 15-point stab empties the ward and switches it off; the single 7.5 injury is
			// half of 15, the same halving a Dragonia shows in DamageTests.
			dragonia.TakeDamage(new DamageInfo(DamageDefOf.Stab, 15f));
			Assert.Equal(0f, comp.DrarrWardHP);
			Assert.False(comp.WardEnabled);
			Assert.Equal(7.5f, dragonia.health.hediffSet.hediffs.OfType<Hediff_Injury>().Single().Severity);

			Gizmo_LFDrarrWardInfo gizmo = dragonia.GetGizmos().OfType<Gizmo_LFDrarrWardInfo>().Single();
			// Drawing the info gizmo records a bar and a label in Widgets; the label shows current
			// over maximum ward HP.
			gizmo.GizmoOnGUI(Vector2.zero, 500f);
			Assert.Equal(0f, Widgets.Bars.Last().Value);
			Assert.Equal("0 / 100", Widgets.Labels.Last().Value);
			// Recovery has not begun 500 ticks after the break but has by 750, and a further 2500
			// ticks refill the ward to 100 and turn it back on.
			Host.Tick(500);
			Assert.False(comp.WardRecovering);
			Host.Tick(250);
			Assert.True(comp.WardRecovering);
			Host.Tick(2500);
			Assert.Equal(100f, comp.DrarrWardHP);
			Assert.True(comp.WardEnabled);
		}

		[Fact]
		public void TheBloodHediffsStayAtHalfAndSpawnAndDeathSetTheWorldsBits()
		{
			Host.NewGame();
			Host.AllowDragonia();
			LF_WorldManager wm = Find.World.GetComponent<LF_WorldManager>();
			Pawn dragonia = Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			// The world manager marks a spawned Dragonia with state 1; despawning sets 0 and death
			// sets 4.
			Assert.Equal(1, wm.DragoniaSpawnState);
			// Raising one blood hediff to 0.9 and deleting the other checks both directions:
			// within 250 ticks each is back at 0.5, and the deleted one has been re-added.
			dragonia.health.hediffSet.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFPureBloodOfAzureDrarr).Severity = 0.9f;
			dragonia.health.RemoveHediff(dragonia.health.hediffSet.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFEyeOfTheDrarrAzure));
			Host.Tick(250);
			Assert.Equal(0.5f, Severity(dragonia, LFHediffDefOf.Hed_LFPureBloodOfAzureDrarr));
			Assert.Equal(0.5f, Severity(dragonia, LFHediffDefOf.Hed_LFEyeOfTheDrarrAzure));
			dragonia.DeSpawn();
			Assert.Equal(0, wm.DragoniaSpawnState);
			GenSpawn.Spawn(dragonia, new IntVec3(6, 0, 6), Find.CurrentMap);
			dragonia.Kill();
			Assert.Equal(4, wm.DragoniaSpawnState);
		}

		[Fact]
		public void AServantDragonIsLoyalBesideAPlayerDragoniaRecoversItsSanityAndItsQuestTimesOut()
		{
			Map map = Host.NewGame();
			Host.AllowDragonia();
			Pawn servant = Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Host.Tick(250);
			// A player servant dragon on its own gains no loyalty; a player Dragonia spawned
			// nearby gives it full loyalty within 250 ticks.
			Assert.False(servant.health.hediffSet.HasHediff(LFHediffDefOf.Hed_LFSolidLoyalty));
			Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(9, 0, 5), Faction.OfPlayer);
			Host.Tick(250);
			Assert.Equal(1f, Severity(servant, LFHediffDefOf.Hed_LFSolidLoyalty));

			// The servant leaves the sad wander by itself within 250 ticks, and exactly one
			// message names it.
			Assert.True(servant.mindState.mentalStateHandler.TryStartMentalState(DefDatabase<MentalStateDef>.GetNamed("Wander_Sad")));
			Host.Tick(250);
			Assert.False(servant.InMentalState);
			Assert.Equal("MSG_RecoverdSanityOnOnesOwn(petite servant dragon)", Messages.Recorded.Single().text);

			CompLFServantDragonGenus comp = servant.GetComp<CompLFServantDragonGenus>();
			// Quest state is set by hand; drawing the pawn then places a question mark overlay on
			// it.
			comp.HoldingQuest = true;
			comp.QuestHeldTick = Find.TickManager.TicksGame;
			servant.Draw();
			Assert.Contains(map.overlayDrawer.Drawn, d => d.Key == servant && d.Value == OverlayTypes.QuestionMark);
			// The quest is still held 180000 ticks after QuestHeldTick but gone 250 ticks later,
			// so the timeout falls inside that window.
			Host.Tick(180000);
			Assert.True(comp.HoldingQuest);
			Host.Tick(250);
			Assert.False(comp.HoldingQuest);
		}
	}
}
