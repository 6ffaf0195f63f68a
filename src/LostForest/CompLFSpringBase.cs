/*
 * Applies a spring thing's effects to the pawns standing on its cell and checks that its terrain
 * still matches it. On each rare tick the comp gathers player or allied pawns on the parent's
 * cell. A hot spring adds warmth, eases hypothermia and removes coolness; a cold one mirrors this
 * with coolness, heatstroke and warmth. Hot springs may also throw vapor, and either kind may
 * refresh the eight surrounding cells on a timer. Last, the parent is destroyed once its cell
 * stops holding the matching spring terrain.
 */
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace LostForest
{
	public class CompProperties_LFSpringBase : CompProperties
	{
        public TerrainDef driesTo;
		public bool IsHot;
        
	    /// <summary>
	    /// The comp class is bound here, so a def using these properties gets CompLFSpringBase
	    /// without naming it.
	    /// </summary>
	    public CompProperties_LFSpringBase()
		{
			this.compClass = typeof(CompLFSpringBase);
		}
	}
    public class CompLFSpringBase : ThingComp
    {
	    public CompProperties_LFSpringBase Props
	    {
		    get
		    {
			    return (CompProperties_LFSpringBase) this.props;
		    }
	    }

	    /// <summary>
	    /// Tick stamps of the last vapor throw and the last neighbour refresh; both start at 0.
	    /// </summary>
	    private int LastMoteThrowTick;
	    private int LastAffectTick;
	    /// <summary>
	    /// Random extra delay before the next vapor mote. It starts between 0 and 500 so springs
	    /// spawned together do not puff on the same tick; later draws use 0 to 400.
	    /// </summary>
	    private int NextMoteTick = Mathf.RoundToInt(Random.value * 500f);
	    private const int WaterAffectInterval = 500;
	    /// <summary>
	    /// Runs on the rare tick (every 250 game ticks), so every amount below is per 250 ticks: a
	    /// pawn on a hot spring for 1000 ticks gains 0.8 warmth severity over four calls.
	    /// </summary>
	    public override void CompTickRare()
        {
            base.CompTickRare();
            // The exact type match excludes Pawn subclasses. The query is lazy and is only
            // evaluated when the loops below enumerate it, against the cell's current thing list.
            var pawns = from x in this.parent.Position.GetThingList(this.parent.Map)
                where x.GetType() == typeof(Pawn) && x.Faction != null &&
                      (x.Faction.IsPlayer || x.Faction.PlayerRelationKind == FactionRelationKind.Ally)
                select x;
            if (this.Props.IsHot)
            {
	            var TickGames = Find.TickManager.TicksGame;
	            // This fires when more than NextMoteTick ticks have passed since the last throw
	            // and the vapor setting is on. E.g. a last throw at 2000 with a delay of 300 fires
	            // on the first rare tick after 2300.
	            if (TickGames > this.LastMoteThrowTick + NextMoteTick && LostForestSettings.RenderHotSpringVapor)
	            {
		            LastMoteThrowTick = TickGames;
		            NextMoteTick = Mathf.RoundToInt(Random.value * 400);
		            LF_TerrainUtility.LFMoteMaker_ThrowVapor(this.parent.Position.ToVector3(), this.parent.Map, 1);
	            }
                if (pawns!=null)
                {
                    foreach (Pawn pawn in pawns)
                    {
                        // Warmth stacks by 0.2 per call, or starts at 0.2 when absent.
                        Hediff hediff1 = pawn.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_HotSpringWarmth);
                        if(hediff1!=null)
                        {
                            hediff1.Severity += .2f;
                        }
                        else
                        {
                            var hediff2 = HediffMaker.MakeHediff(LFHediffDefOf.Hed_HotSpringWarmth, pawn);
                            hediff2.Severity = .2f;
                            pawn.health.AddHediff(hediff2);
                        }
                        // Hypothermia drops by 0.05 per call and is removed outright once at or
                        // below 0.05, so 0.07 becomes 0.02 and is gone on the next call.
                        hediff1 = pawn.health.hediffSet?.GetFirstHediffOfDef(HediffDefOf.Hypothermia);
                        if (hediff1 != null)
                        {
                            if (hediff1.Severity > .05f)
                            {
                                hediff1.Severity -= .05f;
                            }
                            else
                            {
                                pawn.health.RemoveHediff(hediff1);
                            }
                        }
                        // A pawn on a hot spring cannot keep cold spring coolness past this call.
                        hediff1 = pawn.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_ColdSpringCoolness);
                        if (hediff1 != null)
                        {
                            pawn.health.RemoveHediff(hediff1);
                        }
                    }
                }
            }
            else
            {
                // The cold spring mirrors the hot branch: coolness rises by 0.2 or is created at
                // 0.2, heatstroke drops by 0.05 or is removed, and warmth is removed.
                foreach (Pawn pawn in pawns)
                {
                    Hediff hediff1 = pawn.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_ColdSpringCoolness);
                    if(hediff1!=null)
                    {
                        hediff1.Severity += .2f;
                    }
                    else
                    {
                        var hediff2 = HediffMaker.MakeHediff(LFHediffDefOf.Hed_ColdSpringCoolness, pawn);
                        hediff2.Severity = .2f;
                        pawn.health.AddHediff(hediff2);
                    }
                    hediff1 = pawn.health.hediffSet?.GetFirstHediffOfDef(HediffDefOf.Heatstroke);
                    if (hediff1 != null)
                    {
                        if (hediff1.Severity > .05f)
                        {
                            hediff1.Severity -= .05f;
                        }
                        else
                        {
                            pawn.health.RemoveHediff(hediff1);
                        }
                    }
                    hediff1 = pawn.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_HotSpringWarmth);
                    if (hediff1 != null)
                    {
                        pawn.health.RemoveHediff(hediff1);
                    }
                }
            }

            if (LostForestSettings.UpdateSpringWaterRegularly)
            {
	            var TickGames = Find.TickManager.TicksGame;
	            // The strict > combined with 250-tick spacing gives one refresh every 750 ticks,
	            // not 500: from a refresh at 1000, the call at 1500 fails and the one at 1750
	            // passes.
	            if (TickGames > this.LastAffectTick + WaterAffectInterval)
	            {
		            LastAffectTick = TickGames;
		            LF_TerrainUtility.AffectAdjacent8Cell(this.parent.Position, this.parent.Map);
	            }
            }

    	    TerrainDef TerrPos = this.parent.Position.GetTerrain(this.parent.Map);
    	    // The parent counts as in place only on its own kind's terrain: hot springs need
    	    // LFTerr_HotSpring, others need LFTerr_Spring.
    	    bool IsHotSpringCell = Props.IsHot ? (TerrPos == LFDefOf.LFTerr_HotSpring) : (TerrPos == LFDefOf.LFTerr_Spring);
            if (!IsHotSpringCell)
            {
				// DestroyCount starts at -1 and never resets. The first mismatched rare tick only
				// brings it to 0, and the second, even much later, destroys the parent.
				DestroyCount++;
				if (DestroyCount > 0)
				{
			        if (!parent.Destroyed)
			        {
			        	// The map is read before Destroy because a despawned thing no longer
			        	// reports its map.
			        	var map = this.parent.Map;
			            this.parent.Destroy();
						LF_TerrainUtility.SpecificSpawnCheck(map);
			        }
				}
            }
        }
        
        private int DestroyCount = -1;
    }
}
