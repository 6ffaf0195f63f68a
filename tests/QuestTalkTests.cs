/*
 * Drives the talk-to-quest-holder flow from start to end. It covers the float menu option a pawn
 * gives a colonist, the LFJob_InteractWith job that walks the colonist over, the Dialog_Event
 * window that opens, and what accepting the first option changes in the world. The quest stage on
 * LF_WorldManager links the tests: accepting the servant dragon's quest sets it to 1, and
 * accepting the Dragonia's quest from stage 1 sets it to 200.
 */
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;
using Xunit;

namespace LostForest.Tests
{
	public class QuestTalkTests : HostTest
	{
		[Fact]
		public void TalkingToAServantDragonWithAQuestOpensItsDialogAndAcceptingStartsTheQuest()
		{
			Map map = Host.NewGame();
			Pawn dragon = Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn colonist = Host.Colonist(new IntVec3(15, 0, 5));
			// A dragon that holds no quest offers the colonist nothing.
			Assert.Empty(dragon.GetFloatMenuOptions(colonist));
			CompLFServantDragonGenus comp = dragon.GetComp<CompLFServantDragonGenus>();
			comp.HoldingQuest = true;
			// Setting QuestHeldTick to 0 together with HoldingQuest makes the single talk option
			// appear.
			comp.QuestHeldTick = 0;
			FloatMenuOption option = dragon.GetFloatMenuOptions(colonist).Single();
			Assert.Equal("InteractingPawnWith(petite servant dragon)", option.Label);
			option.action();
			Assert.Equal(LFJobDefOf.LFJob_InteractWith, colonist.CurJobDef);
			// Ticking until the colonist has no job walks it the 10 cells to within 1.5 of the
			// dragon and opens the quest dialog as the only window.
			Host.TickUntilIdle(colonist);
			Assert.True(colonist.Position.InHorDistOf(dragon.Position, 1.5f));
			Dialog_Event dialog = Assert.IsType<Dialog_Event>(Find.WindowStack.Windows.Single());
			Assert.Equal("txt_LFQuest00_Text", dialog.curNode.text);
			// Accepting closes the window, clears the dragon's quest flag, sets stage 1, adds one
			// site with the GaitOfAncientOne part and sends one quest letter.
			dialog.curNode.options[0].Activate();
			Assert.Empty(Find.WindowStack.Windows);
			Assert.False(comp.HoldingQuest);
			Assert.Equal(1, Find.World.GetComponent<LF_WorldManager>().QuestStage_GaitOfAncientOne);
			Assert.Equal(LFSitePartDefOf.GaitOfAncientOne, Find.WorldObjects.Sites.Single().parts.Single().def);
			Assert.Equal("LetterLabel_Quest_LFGaitOfAncientOne", Find.LetterStack.LettersListForReading.Single().label);
		}

		[Fact]
		public void TheMenuSaysWhyNotWhenTheDragonIsReservedOrOutOfReach()
		{
			Map map = Host.NewGame();
			Pawn dragon = Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(5, 0, 5), Faction.OfPlayer);
			dragon.GetComp<CompLFServantDragonGenus>().HoldingQuest = true;
			Pawn colonist = Host.Colonist(new IntVec3(15, 0, 5));
			// When another colonist reserves the dragon, the option becomes a disabled one
			// labelled Reserved.
			Host.Colonist(new IntVec3(15, 0, 8)).Reserve(dragon, new Job(JobDefOf.Wait));
			FloatMenuOption option = dragon.GetFloatMenuOptions(colonist).Single();
			Assert.Equal("InteractingPawnWith(petite servant dragon) (Reserved)", option.Label);
			Assert.True(option.Disabled);
			// Deep water on the dragon's cell and all eight of its neighbours leaves no path, so
			// the label ends in NoPath instead.
			foreach (IntVec3 c in GenAdj.CellsAdjacent8Way(dragon.Position).Concat(new[] { dragon.Position }))
			{
				map.terrainGrid.SetTerrain(c, TerrainDefOf.WaterDeep);
			}
			Assert.Equal("InteractingPawnWith(petite servant dragon) (NoPath)", dragon.GetFloatMenuOptions(colonist).Single().Label);
		}

		[Fact]
		public void ADragoniaHoldingTheQuestJoinsThePlayerWhenItsDialogIsAccepted()
		{
			Host.NewGame();
			Find.World.GetComponent<LF_WorldManager>().QuestStage_GaitOfAncientOne = 1;
			Pawn dragonia = Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(5, 0, 5));
			dragonia.GetComp<CompLFPureBloodOfAzureDrarr>().HoldQuest_GaitOfAncientOne = true;
			Pawn colonist = Host.Colonist(new IntVec3(12, 0, 9));
			// The single option starts the talk, and ticking to idle brings up the dialog.
			// Accepting moves the Dragonia into the player's faction, clears its quest flag and
			// sets stage 200.
			dragonia.GetFloatMenuOptions(colonist).Single().action();
			Host.TickUntilIdle(colonist);
			Dialog_Event dialog = Assert.IsType<Dialog_Event>(Find.WindowStack.Windows.Single());
			dialog.curNode.options[0].Activate();
			Assert.Equal(Faction.OfPlayer, dragonia.Faction);
			Assert.False(dragonia.GetComp<CompLFPureBloodOfAzureDrarr>().HoldQuest_GaitOfAncientOne);
			Assert.Equal(200, Find.World.GetComponent<LF_WorldManager>().QuestStage_GaitOfAncientOne);
		}
	}
}
