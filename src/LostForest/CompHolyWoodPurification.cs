/*
 * Gives each friendly pawn in range of a holy wood sapling a small round of treatment at a fixed
 * tick interval, and makes each sapling give off a particle now and then. The clock, radius and
 * working lists are static, so all saplings share one timer. Whichever sapling ticks first after
 * the interval has passed scans every map, and the rest skip until the next interval. In each
 * pass, every player or allied pawn is tested against the saplings on its map and treated once, by
 * the first sapling in range.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Verse;
using RimWorld;

namespace LostForest
{
    public class CompHolyWoodPurification : ThingComp
    {
        /// <summary>
        /// Shared by every sapling, so saving and loading any comp writes and restores this same
        /// value.
        /// </summary>
        private static int LastPurificationTick;
        /// <summary>
        /// Set from the props in PostSpawnSetup, so the setting of the most recently spawned
        /// sapling applies to all of them.
        /// </summary>
        public static int intervalTick;
        /// <summary>
        /// Read from the sapling def once, when the class is first used; it is compared with the
        /// horizontal cell distance from sapling to pawn.
        /// </summary>
        public static float Radius = LFDefOf.LF_HolyWoodSapling.specialDisplayRadius;

        private static List<Map> maps;
        private static IEnumerable<Pawn> pawns;
        private static IEnumerable<Thing> purifier;
        private static IEnumerable<Hediff_Injury> hediff_Injuries;
        private int LastMoteTick;
        /// <summary>
        /// Per-sapling particle timer; the first delay is a random 0 to 60 ticks, so saplings
        /// placed together don't pulse in step.
        /// </summary>
        private int NextMoteTick = Mathf.RoundToInt(UnityEngine.Random.value * 60);

        public new CompProperties_HolyWoodPurification Props => (CompProperties_HolyWoodPurification)this.props;

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref LastPurificationTick, "LastPurificationTick");
        }
        public override void CompTick()
        {
            base.CompTick();
            int NowTick = Find.TickManager.TicksGame;

            // Runs strictly after the interval: with intervalTick 250 and a last run at tick 1000,
            // the next pass happens at tick 1251. A clock behind the last run belongs to an earlier
            // game, so the pass runs at once.
            if (this.parent.Spawned && (NowTick > LastPurificationTick + intervalTick || NowTick < LastPurificationTick))
            {
                // Stamped before the scan, so other saplings ticking on this same tick find the
                // interval not yet elapsed.
                LastPurificationTick = NowTick;
                maps = Find.Maps;
                if (maps == null) return;
                foreach(var map in maps)
                {
                    // Keeps the player's own pawns and pawns of allied factions; factionless pawns
                    // are left out, and the query is evaluated lazily when looped.
                    pawns = map.mapPawns.AllPawnsSpawned.Where((Pawn x) => x.Faction != null && (x.Faction.IsPlayer || x.Faction.PlayerRelationKind == FactionRelationKind.Ally));
                    if (pawns == null) continue;
                    purifier = map.listerThings.ThingsOfDef(LFDefOf.LF_HolyWoodSapling).Where((Thing b) => b != null);
                    if (purifier == null) continue;
                    foreach(Pawn pawn in pawns)
                    {
                        foreach(Thing thing in purifier)
                        {
                            // A pawn is treated at most once per pass even where saplings overlap,
                            // because the break at the end of this block stops the search of
                            // further saplings.
                            if ((thing.Position - pawn.Position).LengthHorizontal <= Radius)
                            {
                                var outdoors = pawn.needs?.outdoors;
                                // Raises the outdoors need by 0.02 per pass.
                                if (outdoors != null) outdoors.CurLevel += 0.02f;
                                var hediffset = pawn.health.hediffSet;
                                var hediff = hediffset?.GetFirstHediffOfDef(HediffDefOf.ToxicBuildup);
                                if (hediff != null)
                                {
                                    // Severity drops by 0.02 per pass, so 0.30 becomes 0.28; at
                                    // 0.02 or below the hediff is removed instead, and the
                                    // floating text shows -2% either way.
                                    if (hediff.Severity > 0.02f) hediff.Severity = Math.Max(hediff.Severity - 0.02f, -1f);
                                    else pawn.health.RemoveHediff(hediff);
                                    var txt = hediff.Label.CapitalizeFirst() + "\n-" + 0.02f.ToStringPercent();
                                    MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, txt, Color.white, 3.65f);
                                }
                                hediff = hediffset?.GetFirstHediffOfDef(LFHediffDefOf.GutWorms);
                                // Worm and parasite infections are marked as tended at quality
                                // 0.75 rather than removed.
                                hediff?.TryGetComp<HediffComp_TendDuration>().CompTended(0.75f, 0);
                                hediff = hediffset?.GetFirstHediffOfDef(LFHediffDefOf.MuscleParasites);
                                hediff?.TryGetComp<HediffComp_TendDuration>().CompTended(0.75f, 0);
                                hediff = hediffset?.GetFirstHediffOfDef(LFHediffDefOf.FibrousMechanites);
                                if (hediff != null)
                                {
                                    // Mechanite infections are removed outright in a single pass.
                                    pawn.health.RemoveHediff(hediff);
                                    var moteTxt = "txtMote_MechanitesInfectionWasCuredCompletely".Translate(hediff.Label).CapitalizeFirst();
                                    MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, moteTxt, Color.white, 3.65f);
                                }
                                hediff = hediffset?.GetFirstHediffOfDef(LFHediffDefOf.SensoryMechanites);
                                if (hediff != null)
                                {
                                    pawn.health.RemoveHediff(hediff);
                                    var moteTxt = "txtMote_MechanitesInfectionWasCuredCompletely".Translate(hediff.Label).CapitalizeFirst();
                                    MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, moteTxt, Color.white, 3.65f);
                                }
                                // Wound healing applies only to flesh races.
                                if (pawn.RaceProps.IsFlesh)
                                {
                                    // Only injuries that aren't permanent qualify, so scars are
                                    // never healed here.
                                    hediff_Injuries = from x in hediffset.hediffs where x as Hediff_Injury != null && !x.IsPermanent() select x as Hediff_Injury;
                                    bool healed = false;
                                    if (hediff_Injuries.Any())
                                    {
                                        // One random injury heals by 0.1 per pass, so a pawn with
                                        // several wounds recovers over many passes.
                                        hediff_Injuries.RandomElement().Heal(0.1f);
                                        healed = true;
                                    }
                                    // After a heal, full recovery is announced only when nothing
                                    // needs tending, no medical rest is wanted and no tended
                                    // injury is still healing.
                                    if (healed && !pawn.health.HasHediffsNeedingTendByPlayer() && !HealthAIUtility.ShouldSeekMedicalRest(pawn) && !hediffset.HasTendedAndHealingInjury() && pawn.ShouldSendNotificationAbout())
                                    {
                                        Messages.Message("MessageFullyHealed".Translate(pawn.LabelCap, pawn), pawn, MessageTypeDefOf.PositiveEvent);
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            // The particle timer is separate from the shared purification clock.
            if (NowTick > LastMoteTick + NextMoteTick)
            {
                LastMoteTick = Find.TickManager.TicksGame;
                // The next delay is 30 to 90 ticks: a random draw of 0.2 gives 18, which is raised
                // to 30.
                NextMoteTick = Mathf.RoundToInt(Mathf.Max(30, UnityEngine.Random.value * 90));
                LFMoteMaker.ThrowParticleA_Sapling(
                    this.parent.DrawPos, this.parent.Map,
                    0.25f
                    );
            }
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            intervalTick = Props.intervalTicks;
        }
    }
}
