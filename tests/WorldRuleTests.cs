/*
 * Exercises the world rules that LF_WorldManager enforces: race join limits on taming and faction
 * changes, the single Dragonia, the cap on servant dragons, quest slot tables, the random quest
 * events, and the caravan, foraging and slaughter hooks. Each rule is checked by its effect, such
 * as a null spawn, a null faction, a line in Log.Messages, a site or a letter. For the random
 * events, SeedWhere finds a seed whose first draws fall on the wanted side of each threshold. The
 * test then reseeds just before DoMTBEventsTicksMidLong, so that method sees those draws.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using RimWorld;
using RimWorld.Planet;
using Verse;
using Verse.AI;
using Xunit;

namespace LostForest.Tests
{
	public class WorldRuleTests : HostTest
	{
		private static LF_WorldManager Manager => Find.World.GetComponent<LF_WorldManager>();

		[Fact]
		public void TamingAndJoiningStopAtTheRacesLimitAndADragoniaIsNeverTamed()
		{
			Host.NewGame();
			Host.AllowDragonia();
			Pawn wild = Host.Spawn(LFPawnKindDefOf.LF_Lefca, new IntVec3(5, 0, 5));
			// A player Lefca among the world pawns fills the default limit. Taming is then
			// refused, and SetFaction leaves the wild Lefca factionless and logs why. Raising the
			// limit to 2 allows both again.
			Assert.True(TameUtility.CanTame(wild));
			Pawn worldLefca = PawnGenerator.GeneratePawn(LFPawnKindDefOf.LF_Lefca, Faction.OfPlayer);
			Find.WorldPawns.PassToWorld(worldLefca);
			Assert.False(TameUtility.CanTame(wild));
			wild.SetFaction(Faction.OfPlayer);
			Assert.Null(wild.Faction);
			Assert.Contains("lefca cannot join player faction any more.", Log.Messages);
			Manager.JoinLimit[LFDefOf.LF_Lefca] = 2;
			Assert.True(TameUtility.CanTame(wild));
			wild.SetFaction(Faction.OfPlayer);
			Assert.Equal(Faction.OfPlayer, wild.Faction);
			// A Dragonia is refused even with AllowDragonia set.
			Assert.False(TameUtility.CanTame(Host.Spawn(LFPawnKindDefOf.LF_Dragonia, new IntVec3(8, 0, 5))));
		}

		[Fact]
		public void ADragoniaSpawnsOnlyOnceAfterTheQuestOpensAndNeverAfterOneDied()
		{
			Map map = Host.NewGame();
			Pawn first = PawnGenerator.GeneratePawn(LFPawnKindDefOf.LF_Dragonia);
			// Generating a Dragonia logs that it is unique, and spawning it is refused until the
			// quest stage is at least 1.
			Assert.Contains("LF_Dragonia is unique one on the world.", Log.Messages);
			Assert.Null(GenSpawn.Spawn(first, new IntVec3(5, 0, 5), map));
			Assert.Contains("LF_Dragonia cannot spawn without questline complete.", Log.Messages);
			Manager.QuestStage_GaitOfAncientOne = 1;
			GenSpawn.Spawn(first, new IntVec3(5, 0, 5), map);
			Assert.True(first.Spawned);
			Log.Messages.Clear();
			Pawn second = PawnGenerator.GeneratePawn(LFPawnKindDefOf.LF_Dragonia);
			Assert.Contains("LF_Dragonia is unique one on the world.", Log.Messages);
			// Once one Dragonia is on the map, a second is refused.
			Assert.Null(GenSpawn.Spawn(second, new IntVec3(7, 0, 5), map));
			Assert.Contains("dragonia's spawn is forbidden.", Log.Messages);

			Pawn carrier = Host.Colonist(new IntVec3(9, 0, 9));
			// The same pawn can be spawned again after being carried. Once it has died, any
			// Dragonia is refused.
			carrier.carryTracker.innerContainer.TryAdd(first);
			Assert.Same(first, GenSpawn.Spawn(first, new IntVec3(9, 0, 10), map));
			first.Kill();
			Assert.Null(GenSpawn.Spawn(second, new IntVec3(7, 0, 5), map));
			Assert.Contains("LF_Dragonia has already died.", Log.Messages);
		}

		[Fact]
		public void AtMostThreeServantDragonsLiveButOneInAPlayerCaravanMayReturnAndCountsOnce()
		{
			Map map = Host.NewGame();
			for (int i = 0; i < 3; i++)
			{
				Assert.NotNull(Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(3 + i, 0, 3), Faction.OfPlayer));
			}
			// With three player servant dragons spawned, a fourth is refused.
			Assert.Null(GenSpawn.Spawn(PawnGenerator.GeneratePawn(LFPawnKindDefOf.LF_PetiteServantDragon), new IntVec3(9, 0, 3), map));
			Assert.Contains("Generation of new LF_PetiteServantDragon is prohibited.", Log.Messages);
			Pawn traveller = map.mapPawns.AllPawnsSpawned.First();
			// Moving one into a player caravan on the world still lets that same pawn spawn back.
			// It counts only once, so after another servant dragon is destroyed a new one fits.
			Find.WorldPawns.PassToWorld(traveller);
			Caravan caravan = new Caravan();
			caravan.SetFaction(Faction.OfPlayer);
			caravan.pawns.Add(traveller);
			Find.WorldObjects.Add(caravan);
			Assert.Same(traveller, GenSpawn.Spawn(traveller, new IntVec3(9, 0, 3), map));
			map.mapPawns.AllPawnsSpawned.First(p => p != traveller).Destroy();
			Assert.NotNull(GenSpawn.Spawn(PawnGenerator.GeneratePawn(LFPawnKindDefOf.LF_PetiteServantDragon), new IntVec3(11, 0, 3), map));
		}

		[Fact]
		public void QuestTablesCountFreeSlotsAndNeedNoSiteAndAPlayerServantDragon()
		{
			Host.NewGame();
			Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(3, 0, 3), Faction.OfPlayer);
			// With one player Foxia, the table leaves Foxia out and lists five kinds, including
			// three free servant dragon slots.
			Assert.True(LF_WorldManager.FindOutQuestSpawnableTable(out Dictionary<PawnKindDef, int> table));
			Assert.False(table.ContainsKey(LFPawnKindDefOf.LF_Foxia));
			Assert.Equal(3, table[LFPawnKindDefOf.LF_PetiteServantDragon]);
			Assert.Equal(5, table.Count);
			// The ancient-one table is empty until the player owns a servant dragon. After that,
			// two servant slots and one Dragonia slot remain, and setting DragoniaSpawnState to 4
			// drops Dragonia.
			Assert.False(LF_WorldManager.GaitOfAncientOneQuestSpawnableTable(out table));
			Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(5, 0, 3), Faction.OfPlayer);
			Assert.True(LF_WorldManager.GaitOfAncientOneQuestSpawnableTable(out table));
			Assert.Equal(2, table[LFPawnKindDefOf.LF_PetiteServantDragon]);
			Assert.Equal(1, table[LFPawnKindDefOf.LF_Dragonia]);
			Manager.DragoniaSpawnState = 4;
			Assert.True(LF_WorldManager.GaitOfAncientOneQuestSpawnableTable(out table));
			Assert.False(table.ContainsKey(LFPawnKindDefOf.LF_Dragonia));
			// A survivor site on the world makes both tables report false.
			Find.WorldObjects.Add(SiteMaker.MakeSite(LFSiteCoreDefOf.FindOutSurvivor, LFSitePartDefOf.FindOutSurvivor, 1, null));
			Assert.False(LF_WorldManager.FindOutQuestSpawnableTable(out table));
			Assert.False(LF_WorldManager.GaitOfAncientOneQuestSpawnableTable(out table));
		}

		/// <summary>
		/// Tries seeds from 1 upward and returns the first whose first two Random.value draws
		/// satisfy rolls. It loops forever if no seed does.
		/// </summary>
		private static int SeedWhere(System.Func<float, float, bool> rolls)
		{
			for (int seed = 1; ; seed++)
			{
				UnityEngine.Random.InitState(seed);
				float a = UnityEngine.Random.value;
				float b = UnityEngine.Random.value;
				if (rolls(a, b))
				{
					return seed;
				}
			}
		}

		[Fact]
		public void QuestEventsFireTheSurvivorQuestThroughItsWorkerAndNoteItInTheStoryState()
		{
			Host.NewGame();
			// A first draw below 1024/600000 fires the survivor quest. The result is one site, one
			// factionless world pawn, one letter and a last-fire entry for the incident.
			UnityEngine.Random.InitState(SeedWhere((a, b) => a < 1024f / 600000f));
			Manager.DoMTBEventsTicksMidLong();
			Site site = Find.WorldObjects.Sites.Single();
			Assert.Equal(LFSiteCoreDefOf.FindOutSurvivor, site.core);
			Pawn survivor = Find.WorldPawns.AllPawnsAlive.Single();
			Assert.Null(survivor.Faction);
			Assert.Equal("LetterText_Quest_LFFindOutSurvivor(" + survivor.LabelShort + ")", Find.LetterStack.LettersListForReading.Single().text);
			Assert.True(Find.World.StoryState.lastFireTicks.ContainsKey(LFIncidentDefOf.Quest_LFFindOutSurvivor));
			UnityEngine.Random.InitState(SeedWhere((a, b) => a < 1024f / 600000f));
			// The same draws again add no site while one already exists.
			Manager.DoMTBEventsTicksMidLong();
			Assert.Single(Find.WorldObjects.Sites);
		}

		[Fact]
		public void QuestEventsFireTheAncientOneQuestOrLetAServantDragonHoldIt()
		{
			Host.NewGame();
			Pawn servant = Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(5, 0, 5), Faction.OfPlayer);
			// A first draw that misses the survivor threshold and a second draw below 1024/1200000
			// open the ancient-one site. The generated pawn holds the quest only if it is a
			// Dragonia.
			UnityEngine.Random.InitState(SeedWhere((a, b) => a >= 1024f / 600000f && b < 1024f / 1200000f));
			Manager.DoMTBEventsTicksMidLong();
			Assert.Equal(LFSiteCoreDefOf.GaitOfAncientOne, Find.WorldObjects.Sites.Single().core);
			Pawn generated = Find.WorldPawns.AllPawnsAlive.Single();
			Assert.Equal(generated.def == LFDefOf.LF_Dragonia, generated.GetComp<CompLFPureBloodOfAzureDrarr>()?.HoldQuest_GaitOfAncientOne ?? false);

			Host.NewGame();
			servant = Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(5, 0, 5), Faction.OfPlayer);
			// Searches for a seed whose third draw is below 1024/900000 while the first two miss
			// their thresholds.
			int seed = 1;
			while (true)
			{
				UnityEngine.Random.InitState(seed);
				float a = UnityEngine.Random.value, b = UnityEngine.Random.value, c = UnityEngine.Random.value;
				if (a >= 1024f / 600000f && b >= 1024f / 1200000f && c < 1024f / 900000f)
				{
					break;
				}
				seed++;
			}
			UnityEngine.Random.InitState(seed);
			Manager.DoMTBEventsTicksMidLong();
			// With the last-queued tick left at its new-game value, the servant does not take the
			// quest. At -900001 the same draws make it hold the quest and post a message, and no
			// site opens.
			Assert.False(servant.GetComp<CompLFServantDragonGenus>().HoldingQuest);
			Manager.LastTick_QuestQueued_GaitOfAncientOne = -900001;
			UnityEngine.Random.InitState(seed);
			Manager.DoMTBEventsTicksMidLong();
			Assert.True(servant.GetComp<CompLFServantDragonGenus>().HoldingQuest);
			Assert.Equal("MSG_PetiteServantDragonWantToTellYouSomething(petite servant dragon)", Messages.Recorded.Last().text);
			Assert.Empty(Find.WorldObjects.Sites);
		}

		[Fact]
		public void CaravanCapacityAndForagingAddTheLFBonuses()
		{
			Host.NewGame();
			Pawn lefca = Host.Spawn(LFPawnKindDefOf.LF_Lefca, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(6, 0, 5), Faction.OfPlayer);
			// A Lefca carries 20 more than the 35 a Foxia carries.
			Assert.Equal(35f + 20f, MassUtility.Capacity(lefca));
			Assert.Equal(35f, MassUtility.Capacity(foxia));
			StringBuilder explanation = new StringBuilder();
			float forage = ForagedFoodPerDayCalculator.GetForagedFoodCountPerInterval(new List<Pawn> { lefca, foxia }, Find.CurrentMap.Biome, Faction.OfPlayer, explanation);
			// The day total of 2.5 includes the +0.5 Lefca line shown in the explanation. The
			// per-interval value is one eighth of that total.
			Assert.Equal((2f + 0.5f) / 8f, forage, 4);
			Assert.Contains("  - Lefca: +0.5", explanation.ToString());
			Assert.Contains("ForagedFoodPerDay(2.5)", explanation.ToString());
		}

		[Fact]
		public void TheSlaughtererNeverPicksAnLFKindLFBeastiansAreNotDesignatedAndButcheringOneIsLogged()
		{
			Host.NewGame();
			Pawn colonist = Host.Colonist(new IntVec3(3, 0, 3));
			Pawn foxia = Host.Spawn(LFPawnKindDefOf.LF_Foxia, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Host.Spawn(LFPawnKindDefOf.LF_PetiteServantDragon, new IntVec3(6, 0, 5), Faction.OfPlayer);
			// With only LF kinds besides the colonist, the slaughterer finds no animal. Once a
			// muffalo is added, it is picked.
			Assert.Null(SlaughtererMentalStateUtility.FindAnimal(colonist));
			Pawn muffalo = Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Muffalo"), new IntVec3(7, 0, 5), Faction.OfPlayer);
			Assert.Same(muffalo, SlaughtererMentalStateUtility.FindAnimal(colonist));
			Designator_Slaughter designator = new Designator_Slaughter();
			// The slaughter designator refuses the Foxia and accepts the muffalo.
			Assert.False(designator.CanDesignateThing(foxia).Accepted);
			Assert.True(designator.CanDesignateThing(muffalo).Accepted);
			foxia.Kill();
			Corpse corpse = Find.CurrentMap.listerThings.AllThings.OfType<Corpse>().Single();
			// Butchering the Foxia corpse still yields products, and it logs a line naming the
			// butcher.
			Assert.NotEmpty(corpse.ButcherProducts(colonist, 1f));
			Assert.Contains(colonist + " butchered LF_Foxia... Elder forest will show a strong displeasure to you.", Log.Messages);
		}
	}
}
