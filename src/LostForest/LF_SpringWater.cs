/*
 * Draws the surface of hot spring water and the edge pieces around it. LFWaterEdgeData holds a
 * cell, a bit score and a scan flag, and all entries sit in one static list, edgeData. When a hot
 * LF_SpringWater is drawn, it looks up the entries for its eight neighbouring cells. It then masks
 * each score with several bit sets and draws the edge graphic chosen for each result on that
 * neighbour's cell. Textures are loaded once into static Graphic fields at startup, and
 * ClearDrawFlag resets the scan flags on the whole list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace LostForest
{
    /// <summary>
    /// One entry of edgeData: a map cell, a score whose low eight bits Draw masks to choose edge
    /// pieces, and a flag that ClearDrawFlag resets.
    /// </summary>
    public class LFWaterEdgeData
    {
        public IntVec3 intVec3;
        public uint Score;
        public bool Scanned;
    }

    /// <summary>
    /// StaticConstructorOnStartup makes the static Graphic fields below load during game startup on
    /// the main thread, rather than on first use.
    /// </summary>
    [StaticConstructorOnStartup]
    public class LF_SpringWater : ThingWithComps
    {
        /// <summary>
        /// Copied from CompLFSpringBase in SpawnSetup; Draw paints the surface and edges only when
        /// this is true.
        /// </summary>
        public bool isHot;

        public override void TickRare()
        {
            base.TickRare();
        }
        
        /// <summary>
        /// Runs each time the thing is drawn; cold springs get only the base drawing.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            // Two settings gate the extras: without the surface setting nothing beyond the base
            // drawing appears, and the edges also need the edge setting.
            if (!LostForestSettings.RenderSpringWaterSurface)
                return;
            if (!isHot)
                return;
            Vector3 drawPos = this.DrawPos;
            // The surface is raised by 1.905 in y so it draws above the base layers; pfix uses the
            // same height so edge pieces sit level with it.
            drawPos.y += 1.905f;
            WaterTex.Draw(drawPos, Rot4.North, this);
            if (LostForestSettings.RenderSpringWaterEdge)
            {
                // Each neighbour is found by a linear FirstOrDefault scan of the shared list,
                // eight scans per hot spring per draw. Only the first entry for a cell is used.
                if (edgeData.Count() == 0) return;
                // Pieces are drawn on the neighbour's cell, not this one. For the north-west
                // neighbour, the ramp is drawn only when bit 128 is set and bits 64 and 16 are
                // clear; with either of those set, nothing is drawn here.
                LFWaterEdgeData data = edgeData.FirstOrDefault(x => x.intVec3 == this.Position + IntVec3.NorthWest);
                if (data != null)
                {
                    uint score = (data.Score & 0b11010000);
                    switch (score) {
                        case 128://Filled Ramp
			                Edge_SERamp.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                }

                // The north neighbour can get up to three layered pieces from overlapping masks,
                // and every case needs bit 64. E.g. Score 72 (64+8): bit 64 draws Edge_S, the mask
                // 0b01101000 gives 72 and draws Edge_SWFill, and the mask 0b11010000 gives 64 and
                // draws Edge_SEHor.
                data = edgeData.FirstOrDefault(x => x.intVec3 == this.Position + IntVec3.North);
                if (data != null)
                {
                    uint score = (data.Score & 0b01000000);
                    switch (score)
                    {
                        case 64:
			                Edge_S.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                    score = (data.Score & 0b01101000);
                    switch (score)
                    {
                        case 72://Filled Horizon
                        case 104:
			                Edge_SWFill.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                        case 64://Horizon
                        case 96:
			                Edge_SWHor.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                    score = (data.Score & 0b11010000);
                    switch (score)
                    {
                        case 80://Filled Horizon
                        case (208):
			                Edge_SEFill.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                        case 64://Horizon
                        case (192):
			                Edge_SEHor.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                }
		        
                // The north-east neighbour draws its ramp only when bit 32 is set and bits 64 and
                // 8 are clear.
                data = edgeData.FirstOrDefault(x => x.intVec3 == this.Position + IntVec3.NorthEast);
                if (data != null)
                {
                    uint score = (data.Score & 0b01101000);
                    switch (score)
                    {
                        case 32:
			                Edge_SWRamp.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                }
                
                // For the west neighbour, bit 16 draws Edge_E and is needed by both vertical
                // pieces. E.g. Score 20 (16+4) draws Edge_E, then Edge_SEVir since 20 & 208 is 16,
                // then Edge_NEVir since 20 & 22 is 20. With bit 64 also set (84), the SE piece
                // drops out because 84 & 208 is 80.
                data = edgeData.FirstOrDefault(x => x.intVec3 == this.Position + IntVec3.West);
                if (data != null)
                {
                    uint score = (data.Score & 0b00010000);
                    switch (score)
                    {
                        case 16:
			                Edge_E.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                    score = (data.Score & 0b11010000);
                    switch (score)
                    {
                        case 16://Vir
                        case 144:
			                Edge_SEVir.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                    score = (data.Score & 0b00010110);
                    switch (score)
                    {
                        case 16://Vir
                        case 20:
			                Edge_NEVir.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                }
                
                // For the east neighbour, bit 8 draws Edge_W and gates both vertical pieces. The
                // NW piece also accepts bit 1 but needs bit 2 clear; the SW piece also accepts bit
                // 32 but needs bit 64 clear.
                data = edgeData.FirstOrDefault(x => x.intVec3 == this.Position + IntVec3.East);
                if (data != null)
                {
                    uint score = (data.Score & 0b00001000);
                    switch (score)
                    {
                        case 8:
			                Edge_W.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                    score = (data.Score & 0b00001011);
                    switch (score)
                    {
                        case 8:
                        case 9://Vir
			                Edge_NWVir.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                    score = (data.Score & 0b01101000);
                    switch (score)
                    {
                        case 8://Vir
                        case 40:
			                Edge_SWVir.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                }

                // The south-west neighbour draws its ramp only when bit 4 is set and bits 16 and 2
                // are clear.
                data = edgeData.FirstOrDefault(x => x.intVec3 == this.Position + IntVec3.SouthWest);
                if (data != null)
                {
                    uint score = (data.Score & 0b00010110);
                    switch (score)
                    {
                        case 4:
			                Edge_NERamp.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                }
                
                // For the south neighbour, every case needs bit 2, which alone draws Edge_N. The
                // NW piece is Hor with bit 8 clear and Fill with it set, whatever bit 1 is; the NE
                // piece is Hor with bit 16 clear and Fill with it set, whatever bit 4 is. E.g.
                // Score 10 draws Edge_N, Edge_NWFill and Edge_NEHor.
                data = edgeData.FirstOrDefault(x => x.intVec3 == this.Position + IntVec3.South);
                if (data != null)
                {
                    uint score = (data.Score & 0b00000010);
                    switch (score)
                    {
                        case 2:
			                Edge_N.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                    score = (data.Score & 0b00001011);
                    switch (score)
                    {
                        case 2:
                        case 3:
			                Edge_NWHor.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                        case 10:
                        case 11:
			                Edge_NWFill.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                    score = (data.Score & 0b00010110);
                    switch (score)
                    {
                        case 18:
                        case 22:
			                Edge_NEFill.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                        case 2:
                        case 6:
			                Edge_NEHor.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                }

                // The south-east neighbour draws its ramp only when bit 1 is set and bits 8 and 2
                // are clear.
                data = edgeData.FirstOrDefault(x => x.intVec3 == this.Position + IntVec3.SouthEast);
                if (data != null)
                {
                    uint score = (data.Score & 0b00001011);
                    switch (score)
                    {
                        case 1:
			                Edge_NWRamp.Draw(data.intVec3.ToVector3()+pfix, Rot4.North, this);
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Because the list is static, this resets Scanned on every entry for every spring at once.
        /// </summary>
        public static void ClearDrawFlag()
        {
            foreach (LFWaterEdgeData data in edgeData)
            {
                data.Scanned = false;
            }
        }

        /// <summary>
        /// The def must include CompLFSpringBase. Its IsHot is copied here once, so Draw reads a
        /// field instead of fetching the comp on every draw.
        /// </summary>
        public override void SpawnSetup(Map map, bool respawningAfterLoad)
        {
            base.SpawnSetup(map, respawningAfterLoad);
            isHot = this.TryGetComp<CompLFSpringBase>().Props.IsHot;
        }

        /// <summary>
        /// Each piece is a 1x1 transparent, white-tinted graphic from GraphicDatabase with its own
        /// Graphic subclass, shared by every spring.
        /// </summary>
        public static Graphic WaterTex =
            GraphicDatabase.Get<Graphic_LFSpringWater>("Things/Terrain/WaterSurface/WaterSurface",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_NWFill =
            GraphicDatabase.Get<Graphic_LFSpringWaterNWF>("Things/Terrain/WaterSurface/NW_F",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_NWHor =
            GraphicDatabase.Get<Graphic_LFSpringWaterNWH>("Things/Terrain/WaterSurface/NW_H",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_NWVir =
            GraphicDatabase.Get<Graphic_LFSpringWaterNWV>("Things/Terrain/WaterSurface/NW_V",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_NWRamp =
            GraphicDatabase.Get<Graphic_LFSpringWaterNWR>("Things/Terrain/WaterSurface/NW_R",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_NEFill =
            GraphicDatabase.Get<Graphic_LFSpringWaterNEF>("Things/Terrain/WaterSurface/NE_F",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_NEHor =
            GraphicDatabase.Get<Graphic_LFSpringWaterNEH>("Things/Terrain/WaterSurface/NE_H",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_NEVir =
            GraphicDatabase.Get<Graphic_LFSpringWaterNEV>("Things/Terrain/WaterSurface/NE_V",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_NERamp =
            GraphicDatabase.Get<Graphic_LFSpringWaterNER>("Things/Terrain/WaterSurface/NE_R",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_SWFill =
            GraphicDatabase.Get<Graphic_LFSpringWaterSWF>("Things/Terrain/WaterSurface/SW_F",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_SWHor =
            GraphicDatabase.Get<Graphic_LFSpringWaterSWH>("Things/Terrain/WaterSurface/SW_H",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_SWVir =
            GraphicDatabase.Get<Graphic_LFSpringWaterSWV>("Things/Terrain/WaterSurface/SW_V",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_SWRamp =
            GraphicDatabase.Get<Graphic_LFSpringWaterSWR>("Things/Terrain/WaterSurface/SW_R",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_SEFill =
            GraphicDatabase.Get<Graphic_LFSpringWaterSEF>("Things/Terrain/WaterSurface/SE_F",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_SEHor =
            GraphicDatabase.Get<Graphic_LFSpringWaterSEH>("Things/Terrain/WaterSurface/SE_H",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_SEVir =
            GraphicDatabase.Get<Graphic_LFSpringWaterSEV>("Things/Terrain/WaterSurface/SE_V",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_SERamp =
            GraphicDatabase.Get<Graphic_LFSpringWaterSER>("Things/Terrain/WaterSurface/SE_R",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_N =
            GraphicDatabase.Get<Graphic_LFSpringWaterN>("Things/Terrain/WaterSurface/North",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_W =
            GraphicDatabase.Get<Graphic_LFSpringWaterW>("Things/Terrain/WaterSurface/West",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_E =
            GraphicDatabase.Get<Graphic_LFSpringWaterE>("Things/Terrain/WaterSurface/East",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
        public static Graphic Edge_S =
            GraphicDatabase.Get<Graphic_LFSpringWaterS>("Things/Terrain/WaterSurface/South",
               ShaderDatabase.Transparent, new Vector2(1f, 1f), Color.white);
               
        /// <summary>
        /// Shared by every LF_SpringWater; Draw matches entries by cell coordinates alone.
        /// </summary>
        public static List<LFWaterEdgeData> edgeData = new List<LFWaterEdgeData>();
        /// <summary>
        /// IntVec3.ToVector3 gives the cell's corner, so adding 0.5 to x and z centres a piece in
        /// its cell; y 1.905 matches the surface height used in Draw.
        /// </summary>
        private static UnityEngine.Vector3 pfix = new UnityEngine.Vector3(.5f, 1.905f, .5f);
    }
}
