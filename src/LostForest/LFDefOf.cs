/*
 * Static lookup of the thing, terrain and trait defs used across the mod. RimWorld's [DefOf]
 * binding fills each public static field after defs load by matching the field name to a defName
 * of the field's type, so other code reads LFDefOf.X instead of searching the def database. Before
 * that binding runs, every field is null.
 */
using RimWorld;
using Verse;

namespace LostForest
{
    /// <summary>
    /// [DefOf] is what triggers the name-based binding; without it every field here would stay
    /// null.
    /// </summary>
    [DefOf]
    public static class LFDefOf
    {
        //Pawn
        public static ThingDef LF_Foxia;
        public static ThingDef LF_Lefca;
        public static ThingDef LF_Wolvern;
        public static ThingDef LF_PetiteServantDragon;
        public static ThingDef LF_Dragonia;
        public static ThingDef LF_Glacia;
        public static ThingDef LF_Flammelia;

        /// <summary>
        /// Building and item defs; renaming a field breaks its binding unless the matching defName
        /// changes with it.
        /// </summary>
        public static ThingDef LF_AlchemyCore;
        public static ThingDef LF_AlchemicBattery;
        public static ThingDef LF_HolyWoodSapling;
        public static ThingDef LF_DaliusSunLamp;
        public static ThingDef LF_AtzldoirStella;
        public static ThingDef LF_EntropyReductionCooler;
        public static ThingDef LF_EltguelmHeater;
        public static ThingDef LF_WaterwayConstructionSpot;
        public static ThingDef LF_KAZUSA_WaterVeinDrillSystem;
        public static ThingDef LF_WaterVeinDrill;
        public static ThingDef LF_HotSpring;
        public static ThingDef LF_Spring;
        public static ThingDef LF_CentralTradeBeacon;
        public static ThingDef LF_DoorJail;

        //Hallowen Lantern
        public static ThingDef LF_Apparel_HalloweenLantern;
        public static ThingDef LFGlow_HalloweenLantern;

        /// <summary>
        /// Unprefixed fields bind the same way, to whatever ThingDef has exactly this defName.
        /// </summary>
        public static ThingDef Limestone;
        public static ThingDef Slate;
        public static ThingDef Marble;

        /// <summary>
        /// Each mote def binds on its own, so a missing def leaves only that field null and logs an
        /// error at startup.
        /// </summary>
        public static ThingDef Mote_LFGlowParticleA;
        public static ThingDef Mote_LFDaliusLampFlareA;
        public static ThingDef Mote_LFDaliusLampFlareB;
        public static ThingDef Mote_LFStellaLampGlowAA;
        public static ThingDef Mote_LFStellaLampGlowAB;
        public static ThingDef Mote_LFStellaLampGlowB;
        public static ThingDef Mote_LFStellaLampGlowC;
        public static ThingDef Mote_LFStellaLampGlowD;
        public static ThingDef Mote_LFStellaLampSprA;
        public static ThingDef Mote_LFStellaLampSprB;
        public static ThingDef Mote_LFStellaLampSumA;
        public static ThingDef Mote_LFStellaLampSumB;
        public static ThingDef Mote_LFStellaLampAutA;
        public static ThingDef Mote_LFStellaLampAutB;
        public static ThingDef Mote_LFStellaLampWinA;
        public static ThingDef Mote_LFStellaLampWinB;

        public static ThingDef Mote_LFGlowAnimTest;

        // TerrainDef
        public static TerrainDef LFTerr_HotSpring;
        public static TerrainDef LFTerr_Spring;

        /// <summary>
        /// TerrainDef fields are matched only against terrain defs, so a ThingDef with the same
        /// name would not fill them.
        /// </summary>
        public static TerrainDef LFTerr_LandfillSoil;
        public static TerrainDef LFTerr_SaltDamagedSoil;
        public static TerrainDef LFTerr_WetArableLand;
        public static TerrainDef LFTerr_WetRichArableLand;
        public static TerrainDef MossyTerrain;
        public static TerrainDef MarshyTerrain;
        public static TerrainDef SoftSand;
        public static TerrainDef Mud;
        public static TerrainDef SoilRich;

        // TraitDef
        public static TraitDef Masochist;
    }
}
