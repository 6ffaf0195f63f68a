/*
 * Checks the mod's alchemic battery, alchemy core, central trade beacon and spike wall against the
 * game's power, short circuit, alert, trade and trap code. The power tests build a net from
 * batteries and a conduit, fire ShortCircuitUtility directly, and read stored energy, letters and
 * messages. The trap tests put colonists and hostile pawns on the wall's cell and tick 8 at a
 * time, then read injuries, hit points and the battle log.
 */
using System.Linq;
using RimWorld;
using Verse;
using Xunit;

namespace LostForest.Tests
{
	public class PowerAndTrapTests : HostTest
	{
		/// <summary>
		/// Spawns a player-owned battery of the named def and sets its stored fraction right away,
		/// so each test fixes its starting energy; with the plain Battery def, 0.6 gives the 600
		/// energy that the letters report.
		/// </summary>
		private static CompPowerBattery Battery(string defName, IntVec3 cell, float pct)
		{
			CompPowerBattery battery = Host.Spawn(DefDatabase<ThingDef>.GetNamed(defName), cell, Faction.OfPlayer).TryGetComp<CompPowerBattery>();
			battery.SetStoredEnergyPct(pct);
			return battery;
		}

		private static Building Conduit(IntVec3 cell) => (Building)Host.Spawn(ThingDefOf.PowerConduit, cell, Faction.OfPlayer);

		[Fact]
		public void AnAlchemicBatteryPreventsAShortCircuitAndAbsorbsTheDrainedEnergy()
		{
			Host.NewGame();
			CompPowerBattery battery = Battery("Battery", new IntVec3(3, 0, 3), 0.6f);
			CompPowerBattery alchemic = Battery("LF_AlchemicBattery", new IntVec3(5, 0, 3), 0f);
			// Both batteries share the conduit's net, so the short circuit drains all 600 from the
			// plain battery. The alchemic battery takes in 540 of it, the letter explains the
			// prevention, and no fire starts.
			ShortCircuitUtility.DoShortCircuit(Conduit(new IntVec3(7, 0, 3)));
			Assert.Equal(0f, battery.StoredEnergy);
			Assert.Equal(540f, alchemic.StoredEnergy, 2);
			Letter letter = Find.LetterStack.LettersListForReading.Single();
			Assert.Equal("ShortCircuit(AnElectricalConduit)\n\nShortCircuitDischargedEnergy(600)\n\nShortCircuitWasPrevented(alchemic battery)\nSCPEffectAbsorptionAllLeakedEnergy(alchemic battery, 600)", letter.text.Replace("\r", ""));
			Assert.Empty(Find.CurrentMap.listerThings.ThingsOfDef(ThingDefOf.Fire));
		}

		[Fact]
		public void AnAlchemyCoreHalvesTheDrainAndStopsRainShortCircuitsButAnotherNetShortsAsUsual()
		{
			Host.NewGame();
			CompPowerBattery battery = Battery("Battery", new IntVec3(3, 0, 3), 0.6f);
			Host.Spawn(LFDefOf.LF_AlchemyCore, new IntVec3(5, 0, 3), Faction.OfPlayer);
			// With a core on the net, the same short circuit leaves 300 of the 600, the 50 percent
			// reduction that the letter names.
			ShortCircuitUtility.DoShortCircuit(Conduit(new IntVec3(7, 0, 3)));
			Assert.Equal(300f, battery.StoredEnergy, 2);
			Assert.Contains("ShortCircuitWasPrevented(alchemy core)\nSCPEffectReductionBatteryPowerLossOnLeakage(alchemy core, 50)", Find.LetterStack.LettersListForReading.Single().text.Replace("\r", ""));
			// A rain short circuit on a net with a core costs no energy and adds a second letter
			// saying it was prevented.
			ShortCircuitUtility.TryShortCircuitInRain(battery.parent);
			Assert.Equal(300f, battery.StoredEnergy, 2);
			Assert.Equal("ShortCircuitRain(battery, battery)\nShortCircuitRainWasPrevented(alchemy core)", Find.LetterStack.LettersListForReading.Last().text);

			// On a second map without a core, the rain short circuit drains the plain battery to
			// zero and is reported through a message rather than a prevention letter.
			Map other = Current.Game.AddMap(20);
			Current.Game.CurrentMap = other;
			CompPowerBattery plain = Battery("Battery", new IntVec3(3, 0, 3), 0.6f);
			ShortCircuitUtility.TryShortCircuitInRain(plain.parent);
			Assert.Equal(0f, plain.StoredEnergy);
			Assert.Equal("ShortCircuitRain(battery, battery)", Messages.Recorded.Single().text);
			Assert.Equal(3, Find.LetterStack.LettersListForReading.Count);
		}

		[Fact]
		public void TheAlchemicBatteryKeepsItsChargeShowsZeroWattsAndCountsForTheAlert()
		{
			Host.NewGame();
			// A solar generator on its own raises the need-batteries alert. An ordinary battery
			// clears it, and after that battery is destroyed the alchemic battery alone keeps it
			// cleared.
			Alert_NeedBatteries alert = new Alert_NeedBatteries();
			Host.Spawn(ThingDefOf.SolarGenerator, new IntVec3(9, 0, 9), Faction.OfPlayer);
			Assert.True(alert.Active);
			CompPowerBattery battery = Battery("Battery", new IntVec3(3, 0, 3), 0.5f);
			Assert.False(alert.Active);
			battery.parent.Destroy();
			CompPowerBattery alchemic = Battery("LF_AlchemicBattery", new IntVec3(5, 0, 3), 0.5f);
			Assert.False(alert.Active);
			CompPowerBattery plain = Battery("Battery", new IntVec3(7, 0, 3), 0.5f);
			// Over 60000 ticks the alchemic battery keeps its 1000 and reports 0 W of
			// self-discharge, while the plain battery falls from 500 to about 495 at 5 W; the 1495
			// in the inspect line is their sum.
			Host.Tick(60000);
			Assert.Equal(1000f, alchemic.StoredEnergy, 2);
			Assert.InRange(plain.StoredEnergy, 494f, 496f);
			Assert.Contains("SelfDischarging: 0 W", alchemic.CompInspectStringExtra());
			Assert.Contains("PowerConnectedRateStored(0, 1495)", alchemic.CompInspectStringExtra());
			Assert.Contains("SelfDischarging: 5 W", plain.CompInspectStringExtra());
		}

		[Fact]
		public void TheAlchemyCoreStoresWithEfficiencyDrawsAndEmptiesOnBreakdown()
		{
			Host.NewGame();
			ThingWithComps core = (ThingWithComps)Host.Spawn(LFDefOf.LF_AlchemyCore, new IntVec3(5, 0, 5), Faction.OfPlayer);
			CompPowerLFAlchemicBattery comp = core.GetComp<CompPowerLFAlchemicBattery>();
			// The core stores half of what it is given: adding 100 gives 50, adding 5000 more
			// stops at the 1000 cap, and drawing 400 leaves 600, a fraction of 0.6.
			comp.AddEnergy(100f);
			Assert.Equal(50f, comp.StoredEnergy);
			comp.AddEnergy(5000f);
			Assert.Equal(1000f, comp.StoredEnergy);
			comp.DrawPower(400f);
			Assert.Equal(0.6f, comp.StoredEnergyPct, 3);
			Assert.Contains("SelfDischarging: 0 W", comp.CompInspectStringExtra());
			// In dev mode the core offers Fill and Empty debug commands; DevMode is reset
			// afterwards so other tests see it off.
			Prefs.DevMode = true;
			Assert.Equal(new[] { "DEBUG: Fill", "DEBUG: Empty" }, core.GetGizmos().OfType<Command_Action>().Select(g => g.defaultLabel));
			Prefs.DevMode = false;
			// A breakdown empties the core and leaves it accepting nothing; drawing from it
			// afterwards logs the game's error for drawing power that is not there.
			core.GetComp<CompBreakdownable>().DoBreakdown();
			Assert.Equal(0f, comp.StoredEnergy);
			Assert.Equal(0f, comp.AmountCanAccept);
			comp.DrawPower(1f);
			Assert.Contains("Drawing power we don't have from " + core, Log.Errors);
		}

		[Fact]
		public void TheAlchemicBatteryDrawsItsBarTurnedClockwise()
		{
			Host.NewGame();
			CompPowerBattery alchemic = Battery("LF_AlchemicBattery", new IntVec3(5, 0, 3), 0.5f);
			// The last draw call is the filled bar: at half charge its x scale is 0.5 and its
			// rotation matches 90 degrees about the up axis.
			alchemic.parent.Draw();
			UnityEngine.Graphics.DrawCall filled = UnityEngine.Graphics.Drawn.Last();
			Assert.Equal(0.5f, filled.matrix.scale.x, 3);
			Assert.Equal(UnityEngine.Quaternion.AngleAxis(90f, UnityEngine.Vector3.up).y, filled.matrix.rotation.y, 4);
		}

		[Fact]
		public void TheCentralBeaconTradesWithin23Point9CellsAndMakesNoStockpile()
		{
			// A 60-cell map keeps the 23.9-cell radius around (30,30), from 6.1 to 53.9, inside
			// the map, so the expected count needs no bounds filter.
			Map map = Host.NewGame(60);
			Host.Spawn(DefDatabase<ThingDef>.GetNamed("LF_CentralTradeBeacon"), new IntVec3(30, 0, 30), Faction.OfPlayer);
			Assert.Empty(map.zoneManager.AllZones);
			int expected = GenRadial.RadialCellsAround(new IntVec3(30, 0, 30), 23.9f, true).Count();
			Assert.Equal(expected, Building_OrbitalTradeBeacon.TradeableCellsAround(new IntVec3(30, 0, 30), map).Count);
			// A plain orbital trade beacon built from a bare def still makes a stockpile over the
			// in-bounds cells of its 7.9-cell radius, and it leaves the central beacon's tradeable
			// cells unchanged.
			ThingDef ordinary = new ThingDef { defName = "OrbitalTradeBeacon", thingClass = typeof(Building_OrbitalTradeBeacon), category = ThingCategory.Building };
			Host.Spawn(ordinary, new IntVec3(5, 0, 5), Faction.OfPlayer);
			Assert.Equal(GenRadial.RadialCellsAround(new IntVec3(5, 0, 5), 7.9f, true).Count(c => c.InBounds(map)), map.zoneManager.AllZones.Single().cells.Count);
			Assert.Equal(expected, Building_OrbitalTradeBeacon.TradeableCellsAround(new IntVec3(30, 0, 30), map).Count);
			// The placement ghost outlines as many cells as the central beacon trades over.
			new PlaceWorker_ShowCentralTradeBeaconRadius().DrawGhost(null, new IntVec3(30, 0, 30), Rot4.North, UnityEngine.Color.white);
			Assert.Equal(expected, GenDraw.FieldEdges.Last().Count);
		}

		private static Building_SpikeWall Wall(IntVec3 cell) => (Building_SpikeWall)Host.Spawn(DefDatabase<ThingDef>.GetNamed("LF_SpikeWall"), cell, Faction.OfPlayer);

		/// <summary>
		/// Spawns a colonist-kind pawn in the first hostile faction, used as the raider on the
		/// wall.
		/// </summary>
		private static Pawn Raider(IntVec3 cell) => Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Colonist"), cell, Find.FactionManager.FirstFactionOfRelation(FactionRelationKind.Hostile));

		[Fact]
		public void ASpikeWallSpringsOnAnUnawarePawnWearsAndIsRebuiltWithAutoRearm()
		{
			Map map = Host.NewGame();
			// Spawning the wall plays the trap arm sound. A colonist pays a path cost of 400 to
			// cross the wall, while the hostile raider sees 0.
			Building_SpikeWall wall = Wall(new IntVec3(5, 0, 5));
			Assert.Contains(SoundDefOf.TrapArm, Verse.Sound.SoundStarter.Played);
			Pawn colonist = Host.Colonist(new IntVec3(5, 0, 5));
			Pawn raider = Raider(new IntVec3(5, 0, 5));
			Assert.Equal(400, wall.PathFindCostFor(colonist));
			Assert.Equal(0, wall.PathFindCostFor(raider));
			// After 8 ticks only the raider is hurt, with a severity between 16 and 24; the wall
			// drops to 285 hit points and one damage entry is logged. Staying on the cell for 8
			// more ticks adds no second injury.
			Host.Tick(8);
			Assert.InRange(raider.health.hediffSet.hediffs.Single().Severity, 16f, 24f);
			Assert.Empty(colonist.health.hediffSet.hediffs);
			Assert.Equal(285, wall.HitPoints);
			Assert.IsType<BattleLogEntry_DamageTaken>(Find.BattleLog.Entries.Single());
			Host.Tick(8);
			Assert.Single(raider.health.hediffSet.hediffs);

			// Auto rearm starts off, and the wall's only toggle turns it on.
			Command_Toggle rearm = wall.GetGizmos().OfType<Command_Toggle>().Single();
			Assert.False(rearm.getIsActive());
			rearm.toggleAction();
			Assert.True(rearm.getIsActive());
			// At 15 hit points, stepping off the cell and back on springs the wall once more,
			// which destroys it; with auto rearm on, a build blueprint for the same def takes its
			// place.
			wall.HitPoints = 15;
			raider.Position = new IntVec3(6, 0, 6);
			Host.Tick(8);
			raider.Position = new IntVec3(5, 0, 5);
			Host.Tick(8);
			Assert.True(wall.Destroyed);
			Assert.Equal(wall.def, ((Blueprint_Build)new IntVec3(5, 0, 5).GetThingList(map).Single(t => t is Blueprint_Build)).thingToBuild);
		}

		[Fact]
		public void ASpikeWallHurtsItsMeleeAttackersAndWildAnimalsSpringItLess()
		{
			Host.NewGame();
			Building_SpikeWall wall = Wall(new IntVec3(5, 0, 5));
			Pawn raider = Raider(new IntVec3(6, 0, 5));
			// A 50-damage melee cut on the wall gives the attacker a single injury of severity 80,
			// while a bullet from the same pawn hurts it no further.
			wall.TakeDamage(new DamageInfo(DefDatabase<DamageDef>.GetNamed("Cut"), 50f, 0f, -1f, raider));
			Assert.Equal(80f, raider.health.hediffSet.hediffs.Single().Severity);
			wall.TakeDamage(new DamageInfo(DefDatabase<DamageDef>.GetNamed("Bullet"), 5f, 0f, -1f, raider));
			Assert.Single(raider.health.hediffSet.hediffs);
			// With a fixed seed, forty muffalo each stand on the repaired wall for 8 ticks. Their
			// injuries total between 4 and 18 out of 40, far fewer than one spring per pawn.
			Rand.Seed = 11;
			int springs = 0;
			for (int i = 0; i < 40; i++)
			{
				Pawn muffalo = Host.Spawn(DefDatabase<PawnKindDef>.GetNamed("Muffalo"), new IntVec3(5, 0, 5));
				wall.HitPoints = 300;
				Host.Tick(8);
				springs += muffalo.health.hediffSet.hediffs.Count;
				muffalo.Destroy();
			}
			Assert.InRange(springs, 4, 18);
		}
	}
}
