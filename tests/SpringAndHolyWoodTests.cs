/*
 * Drives springs, the holy wood sapling and deep water through a hosted game and checks their
 * effects on pawns, terrain, drawing and infestation scoring. Each test starts a fresh game with
 * Host.NewGame, places terrain or things, advances time with Host.Tick, then reads hediffs,
 * terrain, recorded messages, motes and Graphics.Drawn. Spring cells get their objects only after
 * LF_TerrainUtility.SpecificSpawnCheck runs, so the Spring helper calls it after setting the
 * terrain. Static settings that a test changes are put back before it ends.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace LostForest.Tests
{
	public class SpringAndHolyWoodTests : HostTest
	{
		private static Pawn Muffalo(IntVec3 cell, Faction faction) => Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Muffalo"), cell, faction);

		/// <summary>
		/// Sets the terrain, runs the spawn check and returns the one LF_SpringWater on the cell.
		/// Single throws if the check left none or more than one, so a broken spawn fails the test
		/// early.
		/// </summary>
		private static Thing Spring(Map map, IntVec3 cell, TerrainDef terrain)
		{
			map.terrainGrid.SetTerrain(cell, terrain);
			LF_TerrainUtility.SpecificSpawnCheck(map);
			return cell.GetThingList(map).Single(t => t is LF_SpringWater);
		}

		/// <summary>
		/// Reads 0 when the pawn lacks the hediff, so a removed hediff and a zero severity compare
		/// the same.
		/// </summary>
		private static float Severity(Pawn pawn, HediffDef def) => pawn.health.hediffSet.GetFirstHediffOfDef(def)?.Severity ?? 0f;

		[Fact]
		public void AHotSpringWarmsPlayerAndAlliedPawnsOnItAndPuffsVapour()
		{
			Map map = Host.NewGame();
			Spring(map, new IntVec3(5, 0, 5), LFDefOf.LFTerr_HotSpring);
			Pawn mine = Muffalo(new IntVec3(5, 0, 5), Faction.OfPlayer);
			Pawn ally = Muffalo(new IntVec3(5, 0, 5), Find.FactionManager.FirstFactionOfRelation(FactionRelationKind.Ally));
			Pawn stranger = Muffalo(new IntVec3(5, 0, 5), Find.FactionManager.FirstFactionOfRelation(FactionRelationKind.Neutral));
			mine.health.AddHediff(HediffDefOf.Hypothermia).Severity = 0.3f;
			ally.health.AddHediff(LFHediffDefOf.Hed_ColdSpringCoolness);
			bool vapour = false;
			// Ticks one at a time and ORs in whether smoke exists, so a mote seen on any tick
			// counts even if it has faded by the end.
			for (int i = 0; i < 750; i++)
			{
				Host.Tick(1);
				vapour |= map.listerThings.ThingsOfDef(ThingDefOf.Mote_Smoke).Any();
			}
			Assert.True(vapour);
			// 750 ticks are three of the 250-tick spans the cold-spring test uses. The numbers
			// match three steps of +0.2 warmth and -0.05 hypothermia, taking hypothermia from 0.3
			// to 0.15.
			Assert.Equal(0.6f, Severity(mine, LFHediffDefOf.Hed_HotSpringWarmth), 3);
			Assert.Equal(0.15f, Severity(mine, HediffDefOf.Hypothermia), 3);
			// The ally's cold-spring coolness is gone and replaced by warmth, while the neutral
			// pawn gets no hediff at all.
			Assert.Equal(0f, Severity(ally, LFHediffDefOf.Hed_ColdSpringCoolness));
			Assert.Equal(0.6f, Severity(ally, LFHediffDefOf.Hed_HotSpringWarmth), 3);
			Assert.Empty(stranger.health.hediffSet.hediffs);
			// After 1000 more ticks the remaining 0.15 hypothermia must be fully gone.
			Host.Tick(1000);
			Assert.False(mine.health.hediffSet.HasHediff(HediffDefOf.Hypothermia));
		}

		[Fact]
		public void AColdSpringCoolsEasesHeatstrokeAndRemovesItselfWhenItsTerrainIsGone()
		{
			Map map = Host.NewGame();
			Thing spring = Spring(map, new IntVec3(5, 0, 5), LFDefOf.LFTerr_Spring);
			Pawn mine = Muffalo(new IntVec3(5, 0, 5), Faction.OfPlayer);
			mine.health.AddHediff(HediffDefOf.Heatstroke).Severity = 0.3f;
			mine.health.AddHediff(LFHediffDefOf.Hed_HotSpringWarmth);
			Host.Tick(250);
			// One 250-tick span raises coolness to 0.2 and lowers heatstroke from 0.3 to 0.25. It
			// also removes the opposite warmth hediff, and a cold spring throws no smoke.
			Assert.Equal(0.2f, Severity(mine, LFHediffDefOf.Hed_ColdSpringCoolness), 3);
			Assert.Equal(0.25f, Severity(mine, HediffDefOf.Heatstroke), 3);
			Assert.False(mine.health.hediffSet.HasHediff(LFHediffDefOf.Hed_HotSpringWarmth));
			Assert.Empty(map.listerThings.ThingsOfDef(ThingDefOf.Mote_Smoke));
			// With the terrain turned to soil, the object survives the next 250 ticks and is
			// destroyed by the span after that.
			map.terrainGrid.SetTerrain(spring.Position, TerrainDefOf.Soil);
			Host.Tick(250);
			Assert.False(spring.Destroyed);
			Host.Tick(250);
			Assert.True(spring.Destroyed);
		}

		[Fact]
		public void ASpringSpawnsTheMissingObjectsOfItsNeighboursRegularly()
		{
			Map map = Host.NewGame();
			Spring(map, new IntVec3(5, 0, 5), LFDefOf.LFTerr_HotSpring);
			// The second cell gets spring terrain without a spawn check, so its object can only
			// come from the spawned spring filling in its neighbour within 750 ticks.
			map.terrainGrid.SetTerrain(new IntVec3(6, 0, 5), LFDefOf.LFTerr_HotSpring);
			Host.Tick(750);
			Assert.Equal(LFDefOf.LF_HotSpring, new IntVec3(6, 0, 5).GetThingList(map).Single().def);
		}

		[Fact]
		public void TheSpringWaterDrawsItsSurfaceAndEdgesAsTheSettingsAllow()
		{
			Map map = Host.NewGame();
			Thing hot = Spring(map, new IntVec3(5, 0, 5), LFDefOf.LFTerr_HotSpring);
			Thing cold = Spring(map, new IntVec3(15, 0, 5), LFDefOf.LFTerr_Spring);
			// The hot spring draws one surface whose texture name starts with "WaterSurface". The
			// cold spring then draws nothing, so the list still holds one entry.
			hot.Draw();
			Assert.Equal("WaterSurface", UnityEngine.Graphics.Drawn.Single().material.mainTexture.name.Substring(0, 12));
			cold.Draw();
			Assert.Single(UnityEngine.Graphics.Drawn);
			LostForestSettings.RenderSpringWaterEdge = true;
			hot.Draw();
			LostForestSettings.RenderSpringWaterEdge = false;
			// Skip(2) passes over the surface draws from the first and third Draw calls, leaving
			// only the edge draws.
			var edges = UnityEngine.Graphics.Drawn.Skip(2).Select(d => d.material.name).ToList();
			Assert.Contains(edges, n => n.StartsWith("Things/Terrain/WaterSurface/South/"));
			Assert.Contains(edges, n => n.StartsWith("Things/Terrain/WaterSurface/North/"));
			// For cell (5,5) the south edge is drawn at (5.5, 1.905, 6.5).
			Assert.Equal(new UnityEngine.Vector3(5.5f, 1.905f, 6.5f), UnityEngine.Graphics.Drawn.Single(d => d.material.name.StartsWith("Things/Terrain/WaterSurface/South/")).matrix.position);
			// With both the surface and the edges off, nothing is drawn. Each setting is restored
			// right after its Draw call.
			LostForestSettings.RenderSpringWaterSurface = false;
			UnityEngine.Graphics.Drawn.Clear();
			hot.Draw();
			LostForestSettings.RenderSpringWaterSurface = true;
			Assert.Empty(UnityEngine.Graphics.Drawn);
		}

		[Fact]
		public void DeepWaterSaltsTheFertileSoilAroundIt()
		{
			Map map = Host.NewGame();
			map.terrainGrid.SetTerrain(new IntVec3(6, 0, 5), TerrainDefOf.Sand);
			map.terrainGrid.SetTerrain(new IntVec3(4, 0, 5), LFDefOf.MarshyTerrain);
			// On ordinary terrain the call changes nothing and posts no message.
			LF_TerrainUtility.DoSaltDamage(new IntVec3(5, 0, 5), map, 1);
			Assert.Empty(Messages.Recorded);
			map.terrainGrid.SetTerrain(new IntVec3(5, 0, 5), TerrainDefOf.WaterDeep);
			// With radius 1 around deep water at (5,5), sand becomes soft sand, marshy terrain
			// becomes mud and the diagonal soil at (6,6) becomes salt-damaged. Soil two cells away
			// at (7,5) and the water cell itself stay as they were, and exactly one message is
			// posted.
			LF_TerrainUtility.DoSaltDamage(new IntVec3(5, 0, 5), map, 1);
			Assert.Equal(LFDefOf.SoftSand, map.terrainGrid.TerrainAt(new IntVec3(6, 0, 5)));
			Assert.Equal(LFDefOf.Mud, map.terrainGrid.TerrainAt(new IntVec3(4, 0, 5)));
			Assert.Equal(LFDefOf.LFTerr_SaltDamagedSoil, map.terrainGrid.TerrainAt(new IntVec3(6, 0, 6)));
			Assert.Equal(TerrainDefOf.Soil, map.terrainGrid.TerrainAt(new IntVec3(7, 0, 5)));
			Assert.Equal(TerrainDefOf.WaterDeep, map.terrainGrid.TerrainAt(new IntVec3(5, 0, 5)));
			Assert.Equal("SoilWasSaltDamagedByDeepwater", Messages.Recorded.Single().text);
		}

		[Fact]
		public void AHolyWoodSaplingTreatsFriendlyPawnsInRangeEachIntervalAndThrowsParticles()
		{
			// An earlier game ran past a pass of the shared clock; the new one still purifies at once.
			Host.NewGame();
			Host.Spawn(LFDefOf.LF_HolyWoodSapling, new IntVec3(10, 0, 10));
			Host.Tick(2600);
			Map map = Host.NewGame();
			// near is five cells from the sapling at (10,10), while far is fifteen cells away on
			// each axis.
			Pawn near = Host.Colonist(new IntVec3(10, 0, 15));
			Pawn far = Host.Colonist(new IntVec3(25, 0, 25));
			foreach (Pawn p in new[] { near, far })
			{
				p.health.AddHediff(HediffDefOf.ToxicBuildup).Severity = 0.3f;
				p.health.AddHediff(LFHediffDefOf.GutWorms);
				p.health.AddHediff(LFHediffDefOf.FibrousMechanites);
				p.needs.outdoors.CurLevel = 0.5f;
			}
			Host.Injure<Hediff_Injury>(near, "Cut", 0.05f);
			Host.Spawn(LFDefOf.LF_HolyWoodSapling, new IntVec3(10, 0, 10));
			// The sapling acts on the tick it spawns. For near, toxic buildup goes from 0.3 to
			// 0.28, the outdoors need from 0.5 to 0.52, and gut worms are tended. Fibrous
			// mechanites and the injury are removed, and it throws two text motes and posts one
			// fully-healed message. far keeps all three of its hediffs.
			Host.Tick(1);
			Assert.Equal(0.28f, near.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.ToxicBuildup).Severity, 3);
			Assert.Equal(0.52f, near.needs.outdoors.CurLevel, 3);
			Assert.True(near.health.hediffSet.GetFirstHediffOfDef(LFHediffDefOf.GutWorms).IsTended());
			Assert.False(near.health.hediffSet.HasHediff(LFHediffDefOf.FibrousMechanites));
			Assert.DoesNotContain(near.health.hediffSet.hediffs, h => h is Hediff_Injury);
			Assert.Equal(new[] { "Toxic buildup\n-2%", "TxtMote_MechanitesInfectionWasCuredCompletely(fibrous mechanites)" }, MoteMaker.ThrownTexts);
			Assert.Equal("MessageFullyHealed(Colonist, colonist)", Messages.Recorded.Single().text);
			Assert.Equal(3, far.health.hediffSet.hediffs.Count);
			// The next pass comes 2501 ticks later: after 2500 ticks the severity is still 0.28,
			// and one tick more takes it to 0.26.
			Host.Tick(2500);
			Assert.Equal(0.28f, near.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.ToxicBuildup).Severity, 3);
			Host.Tick(1);
			Assert.Equal(0.26f, near.health.hediffSet.GetFirstHediffOfDef(HediffDefOf.ToxicBuildup).Severity, 3);
			Assert.NotEmpty(map.listerThings.ThingsOfDef(LFDefOf.Mote_LFGlowParticleA));

			// The sapling thought is active for near and for a colonist spawned at (12,12), but
			// not for far.
			ThoughtWorker worker = DefDatabase<ThoughtDef>.GetNamed("LF_Thought_ElderTreeSapling").Worker;
			Assert.True(worker.CurrentState(near).Active);
			Assert.False(worker.CurrentState(far).Active);
			Assert.True(worker.CurrentState(Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), new IntVec3(12, 0, 12))).Active);
		}

		[Fact]
		public void InfestationsPickNoCellNearASaplingAStellaOrAPoweredSunLamp()
		{
			// A 60-cell map lets the lamp at x = 50 fit. Every cell is roofed.
			Map map = Host.NewGame(60);
			foreach (IntVec3 c in map.AllCells)
			{
				map.roofGrid[c] = true;
			}
			Host.Spawn(LFDefOf.LF_HolyWoodSapling, new IntVec3(10, 0, 10));
			Host.Spawn(LFDefOf.LF_AtzldoirStella, new IntVec3(30, 0, 10));
			Thing lamp = Host.Spawn(LFDefOf.LF_DaliusSunLamp, new IntVec3(50, 0, 10));
			// Around the sapling at (10,10) the score is 0 seven cells east and 1 eight cells
			// east, so the blocked area ends between the two.
			Assert.Equal(0f, InfestationCellFinder.GetScoreAt(new IntVec3(17, 0, 10), map));
			Assert.Equal(1f, InfestationCellFinder.GetScoreAt(new IntVec3(18, 0, 10), map));
			// The stella blocks (35,10), five cells away from it.
			Assert.Equal(0f, InfestationCellFinder.GetScoreAt(new IntVec3(35, 0, 10), map));
			Assert.Equal(0f, InfestationCellFinder.GetScoreAt(new IntVec3(50, 0, 15), map));
			// The lamp blocks (50,15) only while powered. With power off that cell scores 1.
			lamp.TryGetComp<CompPowerTrader>().PowerOn = false;
			Assert.Equal(1f, InfestationCellFinder.GetScoreAt(new IntVec3(50, 0, 15), map));
			Assert.Equal(1f, InfestationCellFinder.GetScoreAt(new IntVec3(50, 0, 30), map));
		}
	}
}
