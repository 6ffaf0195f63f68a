/*
 * Static helpers for job logic. They find player pawns of a race, test a pawn's readiness and its
 * permanent wounds, build a flee job for animals, choose and count lantern fuel, and find fires in
 * the home area. Each method stands alone and reads live game state. The two enumerators are lazy,
 * so they walk the pawn lists again each time they are enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
    public static class AI
    {
        /////////////Workers/////////////

        public static IEnumerable<Pawn> GetAllGamePawnsPlayerFaction(ThingDef def)
        {
            // World pawns, alive or dead, come first, then the pawns on every map; each is matched
            // by race def and player faction.
            foreach(Pawn p in Find.WorldPawns.AllPawnsAliveOrDead.Where((Pawn x) => x.def == def && x.Faction != null && x.Faction.IsPlayer))
            {
                yield return p;
            }
            foreach(Map map in Find.Maps)
            {
                foreach (Pawn p in map.mapPawns.AllPawns.Where((Pawn x) => x.def == def && x.Faction != null && x.Faction.IsPlayer))
                {
                    yield return p;
                }
            }
            yield break;
        }

        //====================<Pawn>====================
        public static bool CanInteractNow(Pawn pawn)
        {
            // True only for a spawned, living, conscious and awake pawn that isn't in an
            // aggressive mental state.
            return pawn.Spawned && !pawn.Dead && !pawn.Downed && !pawn.InAggroMentalState && pawn.Awake();
        }

        /// <summary>
        /// Lazily keeps the candidates that have permanent injuries, in input order.
        /// </summary>
        public static IEnumerable<Pawn> NPC_ListerOldWoundsPatients(IEnumerable<Pawn> Candidates)
        {
            foreach(Pawn p in Candidates)
            {
                if (NPC_HasOldWounds(p))
                {
                    yield return p;
                }
            }
            yield break;
        }

        public static bool NPC_HasOldWounds(Pawn pawn)
        {
            // Old wounds means permanent injuries; a missing hediff set counts as none.
            if (pawn.health.hediffSet == null) return false;
            List<Hediff> hediffs = pawn.health.hediffSet.hediffs;
            for (int i = 0; i < hediffs.Count; i++)
            {
                Hediff_Injury exists = hediffs[i] as Hediff_Injury;
                if (exists != null && exists.IsPermanent())
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns a retreat job, or null with a floating message when there is nothing to flee
        /// from or no region to search.
        /// </summary>
        public static Job MakeRetreatJobAnimal(Pawn pawn, float distance)
        {
            List<Thing> tmplist = new List<Thing>();
            IntVec3 fleeDest;
            // While a retreat is under way and its cell isn't reached yet, the same destination is
            // reused, so the animal doesn't change course on every call.
            if(pawn.CurJob != null && pawn.CurJob.def == LFJobDefOf.LFJob_AnimalRetreat && pawn.CurJob.targetA.Cell != pawn.Position)
            {
                fleeDest = pawn.CurJob.targetA.Cell;
            }
            else
            {
                // Threats are gathered in stages: attack targets the map already knows for this
                // pawn, then projectiles in flight.
                List<IAttackTarget> tmpTargets = pawn.Map.attackTargetsCache.GetPotentialTargetsFor(pawn);
                for (int j = 0; j < tmpTargets.Count; j++)
                {
                    Thing thing = tmpTargets[j].Thing;
                    if (SelfDefenseUtility.ShouldFleeFrom(thing, pawn, false, false))
                    {
                        tmplist.Add(thing);
                    }
                }
                List<Thing> list = pawn.Map.listerThings.ThingsInGroup(ThingRequestGroup.ProjectileHitFlag);
                for (int j = 0; j < list.Count; j++)
                {
                    Thing exists = list[j];
                    if (SelfDefenseUtility.ShouldFleeFrom(exists, pawn, false, false))
                    {
                        tmplist.Add(exists);
                    }
                }
                if (!tmplist.Any<Thing>())
                {
                    Region region = pawn.GetRegion(RegionType.Set_Passable);
                    if (region == null)
                    {
                        MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, "txtMote_NoEscapePath".Translate(), Color.white, 3.65f);
                        return null;
                    }
                    // Fallback: a breadth-first search through up to 9 passable regions that
                    // crosses only open doors; the callback always returns false, so the search
                    // never stops early and collects every threat it finds.
                    RegionTraverser.BreadthFirstTraverse(region, (Region from, Region reg) => reg.door == null || reg.door.Open, delegate (Region reg)
                    {
                        List<Thing> thingList = reg.ListerThings.ThingsInGroup(ThingRequestGroup.AttackTarget);
                        for (int j = 0; j < thingList.Count; j++)
                        {
                            Thing threat = thingList[j];
                            if (SelfDefenseUtility.ShouldFleeFrom(threat, pawn, false, false))
                            {
                                tmplist.Add(threat);
                                Log.Warning(string.Format("  Found a viable threat {0}; tests are {1}, {2}, {3}", new object[]
                                {
                                    threat.LabelShort,
                                    threat.Map.attackTargetsCache.Debug_CheckIfInAllTargets(threat as IAttackTarget),
                                    threat.Map.attackTargetsCache.Debug_CheckIfHostileToFaction(pawn.Faction, threat as IAttackTarget),
                                    threat is IAttackTarget
                                }), false);
                            }
                        }
                        return false;
                    }, 9, RegionType.Set_Passable);
                    if (!tmplist.Any<Thing>())
                    {
                        // If no threat was found anywhere, an animal fighting in melee flees from
                        // its target; this path returns at once and skips the stricter check
                        // below.
                        if(pawn.CurJob != null && pawn.CurJob.def == JobDefOf.AttackMelee && pawn.CurJob.targetA != null)
                        {
                            tmplist.Add(pawn.CurJob.targetA.Thing);
                            fleeDest = CellFinderLoose.GetFleeDest(pawn, tmplist, distance);
                            return new Job(LFJobDefOf.LFJob_AnimalRetreat, new LocalTargetInfo(fleeDest));
                        }
                        MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, "txtMote_NoThreatEnoughToEscape".Translate(), Color.white, 3.65f);
                        return null;
                    }
                }
                // At least one gathered threat must also pass ShouldFleeFrom with its third
                // argument true, so threats that pass only the looser test above don't cause a
                // retreat.
                if (!tmplist.Any((Thing x) => SelfDefenseUtility.ShouldFleeFrom(x, pawn, true, false)))
                {
                    MoteMaker.ThrowText(pawn.DrawPos, pawn.Map, "txtMote_NoEnemyNearby".Translate(), Color.white, 3.65f);
                    return null;
                }
                // Picks a cell away from all gathered threats, within the given distance.
                fleeDest = CellFinderLoose.GetFleeDest(pawn, tmplist, distance);
            }
            return new Job(LFJobDefOf.LFJob_AnimalRetreat, new LocalTargetInfo(fleeDest));

        }

        /// <summary>
        /// Fuels are tried in the order of data.fuels. The first allowed type with a reachable,
        /// unforbidden and reservable item wins, so a far item of an earlier fuel is chosen over a
        /// close item of a later one.
        /// </summary>
        public static Thing FindBestFuelForLantern(Pawn pawn, LightSourceApparel refuelable)
        {
            if (!refuelable.data.fuels.Any()) return null;
            foreach (KeyValuePair<ThingDef, float> pair in refuelable.data.fuels)
            {
                // The filter must hold an entry for every fuel's def name, because First throws
                // when nothing matches.
                if (!refuelable.filter.First((ThingFilterForLantern x) => x.thingDef == pair.Key.defName).Allowed) continue;
                Predicate<Thing> validator = delegate (Thing x)
                {
                    return !x.IsForbidden(pawn) && pawn.CanReserve(x, 1, -1, null, false);
                };
                var fuelThingFound = GenClosest.ClosestThingReachable(
                    pawn.Position,
                    pawn.Map,
                    ThingRequest.ForDef(pair.Key),
                    PathEndMode.ClosestTouch,
                    TraverseParms.For(pawn, Danger.Deadly, TraverseMode.ByPawn, false),
                    9999f,
                    validator,
                    null);
                if(fuelThingFound != null)
                {
                    return fuelThingFound;
                }
            }
            return null;
        }

        public static int EstimateRefuelCountOf(LightSourceApparel src, Thing fuel, bool ConsiderStackCount = true)
        {
            // A fuel def that isn't listed yields the default pair with value 0, which falls
            // through to the error branch.
            KeyValuePair<ThingDef, float> fuelData = src.data.fuels.FirstOrDefault(x => x.Key == fuel.def);
            if(fuelData.Value > 0)
            {
                // Units needed to fill up, rounded up: cap 100, current 35 and 20 fuel per unit
                // give 65 / 20 = 3.25, so 4; with a stack of 3, the result is 3.
                int count = Mathf.CeilToInt((src.data.fuelCap - src.curFuel) / fuelData.Value);
                return ConsiderStackCount ? Math.Min(fuel.stackCount, count) : count;
            }
            Log.ErrorOnce("fuel's efficiency must be bigger than 0f.", 0);
            // Returns 1 so callers still get a usable count.
            return 1;
        }

        public static bool FireInHomeArea(Map map)
        {
            // True if any fire stands on a Home area cell that isn't fogged.
            var list = map.listerThings.ThingsOfDef(ThingDefOf.Fire);
            for(int i = 0; i < list.Count; i++)
            {
                Thing fire = list[i];
                if(map.areaManager.Home[fire.Position] && !fire.Position.Fogged(fire.Map))
                {
                    return true;
                }
            }
            return false;
        }

        //completely copied from JobGiver_ExtinguishSelf.
        //I don't like it but have no choice.
        public static Thing FindNearestFire(Pawn pawn)
        {
            // Returns the closest reachable fire on an unfogged Home area cell that the pawn can
            // reserve, or null when there is none.
            IntVec3 position = pawn.Position;
            Map map = pawn.Map;
            Predicate<Thing> validator = delegate (Thing x)
            {
                return map.areaManager.Home[x.Position] && !x.Position.Fogged(map) && pawn.CanReserve(x, 1, -1, null, false);
            };
            var fire = GenClosest.ClosestThingReachable(
                pawn.Position,
                pawn.Map,
                ThingRequest.ForDef(ThingDefOf.Fire),
                PathEndMode.Touch,
                TraverseParms.For(pawn, Danger.Deadly, TraverseMode.ByPawn, false),
                9999f,
                validator,
                null);
            if (fire != null) return fire;
            return null;
        }

        
    }
}
