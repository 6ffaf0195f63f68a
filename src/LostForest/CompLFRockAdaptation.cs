/*
 * Replaces a spawned thing with another thing once a set number of game ticks has passed since it
 * first spawned. The properties class supplies the target def and the delay, and the comp records
 * the spawn tick once, saves it, and compares it on every rare tick.
 */
using Verse;

namespace LostForest
{
    public class CompProperties_LFRockAdaptation : CompProperties
    {
        public ThingDef ChangeTo;
        /// <summary>
        /// With the default -1 the delay check passes on the first rare tick, since TicksGame is
        /// never below spawnedTick.
        /// </summary>
        public int TicksToAdaptation = -1;

        public CompProperties_LFRockAdaptation()
        {
            this.compClass = typeof(CompLFRockAdaptation);
        }
    }

    public class CompLFRockAdaptation : ThingComp
    {
        public CompProperties_LFRockAdaptation Props => (CompProperties_LFRockAdaptation)this.props;
        /// <summary>
        /// -1 means not yet recorded, so a value restored from a save is kept.
        /// </summary>
        private int spawnedTick = -1;

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            if (spawnedTick < 0) spawnedTick = Find.TickManager.TicksGame;
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref spawnedTick, "spawnedTick", -1);
        }

        public override void CompTickRare()
        {
            base.CompTickRare();
            // Example: spawned at tick 1000 with TicksToAdaptation 2500, the swap happens on the
            // first rare tick after tick 3500.
            if (Find.TickManager.TicksGame > spawnedTick + Props.TicksToAdaptation)
            {
                var pos = this.parent.Position;
                ThingDef L_Thing = (Props.ChangeTo != null) ? Props.ChangeTo : null;
                // The map is captured before Destroy, which despawns the parent and leaves it
                // without a map.
                Map L_Map = this.parent.Map;

                if (!this.parent.Destroyed)
                {
                    this.parent.Destroy();
                }
                // With no ChangeTo the parent is only destroyed and nothing takes its place.
                if (L_Thing != null)
                {
                    Thing thing = (Thing)ThingMaker.MakeThing(L_Thing);
                    GenSpawn.Spawn(thing, pos, L_Map);
                }
            }
        }
    }
}
