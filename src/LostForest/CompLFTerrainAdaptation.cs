/*
 * Turns the terrain under a spawned thing into a configured terrain after a set delay, then
 * destroys the thing. The spawn tick is recorded once, saved, and checked on rare ticks, as in the
 * rock comp.
 */
using Verse;

namespace LostForest
{
    public class CompProperties_LFTerrainAdaptation : CompProperties
    {
        public TerrainDef ChangeTo;
        /// <summary>
        /// The default -1 makes the change happen on the first rare tick after spawning.
        /// </summary>
        public int TicksToAdaptation = -1;

        public CompProperties_LFTerrainAdaptation()
        {
            this.compClass = typeof(CompLFTerrainAdaptation);
        }
    }

    public class CompLFTerrainAdaptation : ThingComp
    {
        public CompProperties_LFTerrainAdaptation Props => (CompProperties_LFTerrainAdaptation)this.props;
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
            // Example: spawned at tick 600 with TicksToAdaptation 1200, the terrain changes on the
            // first rare tick after tick 1800.
            if (Find.TickManager.TicksGame > spawnedTick + Props.TicksToAdaptation)
            {
                var pos = this.parent.Position;
                TerrainDef L_Terrain = (Props.ChangeTo != null) ? Props.ChangeTo : null;
                // Terrain is set before Destroy, while parent.Map is still valid.
                if (L_Terrain != null)
                {
                    this.parent.Map.terrainGrid.SetTerrain(pos, L_Terrain);
                }
                // Without a ChangeTo the parent is still destroyed and the terrain stays as it
                // was.
                if (!this.parent.Destroyed)
                {
                    this.parent.Destroy();
                }
            }
        }
    }
}
