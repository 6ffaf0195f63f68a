/*
 * A trap building that, once every eighth tick, rolls a spring chance for each pawn newly standing
 * on its cell. A sprung trap stabs the pawn, logs the hit and loses hit points, and may be
 * destroyed and re-queued as a blueprint when auto-rearm is on. Pawns judged to know of the trap
 * get extra path costs. Adjacent melee attackers take reflected stab damage. The touchingPawns
 * list is shared by Tick and save/load, so a pawn is rolled only when it arrives, not again while
 * it stays.
 */
using RimWorld;
using RimWorld.Planet;
using System.Collections.Generic;
using Verse;
using Verse.AI.Group;
using Verse.Sound;

using UnityEngine;

namespace LostForest
{
    public class Building_SpikeWall : Building
    {
        /// <summary>
        /// Scales each spring's damage by a random factor from 80% to 120%.
        /// </summary>
        private static readonly FloatRange DamageRandomFactorRange = new FloatRange(0.8f, 1.2f);

        /// <summary>
        /// Flipped by the gizmo, saved with the building, and checked by CheckAutoRebuild.
        /// </summary>
        protected bool autoRearm;

        private const ushort KnowerPathFindCost = 400;

        private const ushort KnowerPathWalkCost = 40;
        /// <summary>
        /// GetEndurance returns DamageCount (20) while DamageCountResearched is non-zero, so each
        /// spring removes ceil(MaxHitPoints / 20) hit points; with 300 max that is 15.
        /// </summary>
        private static readonly float DamageCount = 20f;
        private static readonly float DamageCountResearched = 30f;

        private List<Pawn> touchingPawns = new List<Pawn>();

        /// <summary>
        /// Map is read before Spring because Spring can destroy the building, after which Map is no
        /// longer available for the letter's target.
        /// </summary>
        private void CheckSpring(Pawn p)
        {
            if (Rand.Chance(SpringChance(p)))
            {
                var map = Map;
                Spring(p);
                if (p.Faction == Faction.OfPlayer || p.HostFaction == Faction.OfPlayer)
                {
                    Find.LetterStack.ReceiveLetter("LetterFriendlyTrapSprungLabel".Translate(p.LabelShort, p), "LetterFriendlyTrapSprung".Translate(p.LabelShort, p),
                        LetterDefOf.NegativeEvent, new TargetInfo(base.Position, map));
                }
            }
        }

        /// <summary>
        /// Starts at 1; only pawns that know of the trap lower it: factionless animals get 0.5
        /// times the def's wild-animal factor, other factionless pawns 0.8, and pawns with a
        /// faction 0. Both stats then scale it and the result is clamped to 0–1; for example, a
        /// knowing wild animal with factor 0.2 and stats of 1 gets 0.1, while a non-knower with
        /// stats of 1 always springs it.
        /// </summary>
        protected float SpringChance(Pawn p)
        {
            var chance = 1f;
            if (KnowsOfTrap(p))
            {
                if (p.Faction == null)
                {
                    if (p.RaceProps.Animal)
                    {
                        chance = 0.5f;
                        chance *= def.building.trapPeacefulWildAnimalsSpringChanceFactor;
                    }
                    else
                    {
                        chance = 0.8f;
                    }
                }
                else if (p.Faction == Faction)
                {
                    chance = 0f;
                }
                else
                {
                    chance = 0f;
                }
            }

            chance *= this.GetStatValue(StatDefOf.TrapSpringChance) * p.GetStatValue(StatDefOf.PawnTrapSpringChance);
            return Mathf.Clamp01(chance);
        }

        /// <summary>
        /// If every clause holds, the pawn knows only when it is factionless and humanlike. Failing
        /// any clause means it knows. A hostile raider passes every clause and returns false, as
        /// does a wild animal in an aggressive mental state. A member of the trap's faction fails
        /// the first clause, and a calm wild animal fails the second, so both return true.
        /// </summary>
        public bool KnowsOfTrap(Pawn p)
        {
            if ((p.Faction == null || p.Faction.HostileTo(Faction)) && (p.Faction != null || !p.RaceProps.Animal || p.InAggroMentalState) && (p.guest == null || !p.guest.Released) && (p.IsPrisoner || Faction == null || p.HostFaction != Faction) && (!p.RaceProps.Humanlike || !CaravanFormingUtility.IsFormingCaravan(p)) && (!p.IsPrisoner || !p.guest.ShouldWaitInsteadOfEscaping || Faction != p.HostFaction))
            {
                return p.Faction == null && p.RaceProps.Humanlike;
            }

            return true;
        }

        /// <summary>
        /// Knowers pay 400 (find) or 40 (walk) and so tend to route around the trap; everyone else
        /// sees no extra cost.
        /// </summary>
        public override ushort PathFindCostFor(Pawn p)
        {
            if (!KnowsOfTrap(p))
            {
                return 0;
            }

            return KnowerPathFindCost;
        }

        public override ushort PathWalkCostFor(Pawn p)
        {
            if (!KnowsOfTrap(p))
            {
                return 0;
            }

            return KnowerPathWalkCost;
        }

        /// <summary>
        /// The arm sound plays only for a fresh spawn, not when loading a save.
        /// </summary>
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            if (!respawningAfterLoad)
            {
                SoundDefOf.TrapArm.PlayOneShot(new TargetInfo(base.Position, map));
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Values.Look(ref autoRearm, "autoRearm", false);
            // Saving touchingPawns by reference keeps pawns already on the cell from being rolled
            // again after a load.
            Scribe_Collections.Look(ref touchingPawns, "touchingPawns", LookMode.Reference);
        }

        public override void Tick()
        {
            // Masking with 7 is true once every eight ticks.
            if (Spawned && (Find.TickManager.TicksGame & 7) == 7)
            {
                var thingList = Position.GetThingList(Map);
                for (var i = 0; i < thingList.Count; i++)
                {
                    if (thingList[i] is Pawn pawn && !touchingPawns.Contains(pawn))
                    {
                        touchingPawns.Add(pawn);
                        CheckSpring(pawn);
                    }
                }

                // Dropping pawns that left the cell or despawned lets them be rolled again when
                // they return.
                for (var j = 0; j < touchingPawns.Count; j++)
                {
                    var pawn2 = touchingPawns[j];
                    if (!pawn2.Spawned || pawn2.Position != Position)
                    {
                        touchingPawns.Remove(pawn2);
                    }
                }
            }

            base.Tick();
        }

        public void Spring(Pawn p)
        {
            // Spawned and Map are captured first because SpringSub or Destroy can despawn the
            // building.
            var spawned = Spawned;
            var map = Map;
            SpringSub(p);
            if (def.building.trapDestroyOnSpring)
            {
                // SpringSub may already have destroyed it by draining hit points.
                if (!base.Destroyed)
                {
                    Destroy();
                }

                if (spawned)
                {
                    CheckAutoRebuild(map);
                }
            }
        }

        /// <summary>
        /// The sound always plays, but a null pawn takes no damage and causes no wear. Damage is
        /// TrapMeleeDamage times the random factor, and armor penetration is half of that; for
        /// example, a stat of 20 and a factor of 1.1 give 22 damage with 11 penetration.
        /// </summary>
        protected void SpringSub(Pawn p)
        {
            SoundDefOf.TrapSpring.PlayOneShot(new TargetInfo(base.Position, Map));
            if (p == null)
            {
                return;
            }

            var statValue = this.GetStatValue(StatDefOf.TrapMeleeDamage);
            var damage = statValue * DamageRandomFactorRange.RandomInRange;
            var armorPenetration = damage * 0.5f;
            var hitIndex = 0;
            var info = new DamageInfo(DamageDefOf.Stab, damage, armorPenetration, -1f, this);
            var damageResult = p.TakeDamage(info);
            if (hitIndex == 0)
            {
                var battleLogEntry_DamageTaken = new BattleLogEntry_DamageTaken(p, RulePackDefOf.DamageEvent_TrapSpike);
                Find.BattleLog.Add(battleLogEntry_DamageTaken);
                damageResult.AssociateWithLog(battleLogEntry_DamageTaken);
            }

            hitIndex++;
            // Each spring wears the trap down; at zero it is destroyed and may queue a rebuild.
            HitPoints -= Mathf.CeilToInt(MaxHitPoints / GetEndurance());
            if (HitPoints <= 0 && !Destroyed)
            {
                var spawned = Spawned;
                var map = Map;
                Destroy();
                if (spawned)
                {
                    CheckAutoRebuild(map);
                }
            }
        }

        /// <summary>
        /// Retaliates only against another thing adjacent to or inside this cell whose damage is
        /// neither ranged nor explosive. The reflected damage is dealt × 0.1 × TrapMeleeDamage,
        /// capped at 80, with 15% armor penetration and the angle reversed; for example, 30 dealt
        /// with a stat of 20 gives 60, and 50 dealt gives 100, which is capped to 80.
        /// </summary>
        public override void PostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
            base.PostApplyDamage(dinfo, totalDamageDealt);
            var retaliate = dinfo.Instigator != null && dinfo.Instigator != this && !dinfo.Def.isRanged &&
                       !dinfo.Def.isExplosive && dinfo.Instigator.AdjacentTo8WayOrInside(this);
            if (retaliate)
            {
                var reflected = totalDamageDealt * 0.1f * this.GetStatValue(StatDefOf.TrapMeleeDamage);
                var damage = Mathf.Min(80f, reflected);
                var info = new DamageInfo(DamageDefOf.Stab, damage, damage * 0.15f, -dinfo.Angle, null, null, null, DamageInfo.SourceCategory.ThingOrUnknown, dinfo.Instigator);
                var damageResult = dinfo.Instigator.TakeDamage(info);
                var battleLogEntry_DamageTaken = new BattleLogEntry_DamageTaken(dinfo.Instigator as Pawn, RulePackDefOf.DamageEvent_TrapSpike);
                Find.BattleLog.Add(battleLogEntry_DamageTaken);
                damageResult.AssociateWithLog(battleLogEntry_DamageTaken);
            }
        }

        private float GetEndurance()
        {
            if (DamageCountResearched == 0)
            {
                return DamageCountResearched;
            }

            return DamageCount;
        }

        /// <summary>
        /// Appends the rearm toggle to the base gizmos; the flag only has effect if CanSetAutoRearm
        /// holds when a rebuild is checked.
        /// </summary>
        public override IEnumerable<Gizmo> GetGizmos()
        {
            var command_Toggle = new Command_Toggle();
            command_Toggle.hotKey = KeyBindingDefOf.Command_TogglePower;
            command_Toggle.icon = TexCommand.RearmTrap;
            command_Toggle.defaultLabel = "LFFF_CommandRearmTrapLabel".Translate();
            command_Toggle.defaultDesc = "LFFF_CommandRearmTrapDesc".Translate();
            command_Toggle.getIsActive = () => autoRearm;
            command_Toggle.toggleAction = delegate
            {
                autoRearm = !autoRearm;
            };
            return new List<Gizmo>(base.GetGizmos())
            {
                command_Toggle
            };
        }

        public override void Kill(DamageInfo? dinfo = null, Hediff exactCulprit = null)
        {
            // Captured before base.Kill despawns the building, so the rebuild still has a map.
            var spawned = Spawned;
            var map = Map;
            base.Kill(dinfo, exactCulprit);
            if (spawned)
            {
                CheckAutoRebuild(map);
            }
        }

        protected bool CanSetAutoRearm
        {
            get
            {
                // Requires player ownership, a blueprint def and finished research.
                return Faction == Faction.OfPlayer && def.blueprintDef != null && def.IsResearchFinished;
            }
        }

        /// <summary>
        /// The map is passed in because the building is usually already despawned here; a player
        /// blueprint with the same def, rotation and stuff is placed only if placement is accepted.
        /// </summary>
        protected void CheckAutoRebuild(Map map)
        {
            if (autoRearm && CanSetAutoRearm && map != null &&
                GenConstruct.CanPlaceBlueprintAt(def, Position, Rotation, map, false, null, null, Stuff).Accepted)
            {
                GenConstruct.PlaceBlueprintForBuild(def, Position, map, Rotation, Faction.OfPlayer, Stuff);
            }
        }
    }
}
