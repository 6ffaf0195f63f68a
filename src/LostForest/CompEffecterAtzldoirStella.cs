/*
 * Drives the floating star lamp. On each rare tick it refreshes the map's season and quadrum from
 * the world tile. While the flick switch is on, it also throws glow particles, plus seasonal ones
 * when the player has enabled them. Each frame, PostDraw bobs the star along WaveTable, swaps
 * between the two eight-frame base graphics every 64 ticks, and draws the matching glow over it
 * plus two trailing pulsing overlays. PostSpawnSetup caches the flick comp and seeds season and
 * quadrum, so the inspect string has values before the first rare tick. Only the seasonal toggle
 * is saved; season and quadrum are always recomputed.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace LostForest
{

    /// <summary>
    /// The attribute makes the game run the static field initializers at startup on the main
    /// thread, where loading graphics from the database is allowed.
    /// </summary>
    [StaticConstructorOnStartup]
    public class CompEffecterAtzldoirStella : ThingComp
    {
        public CompProperties_EffecterAtzldoirStella Props
        {
            get
            {
                return (CompProperties_EffecterAtzldoirStella)this.props;
            }
        }

        /// <summary>
        /// StellaBaseA and StellaBaseB hold the first and second halves of the star animation,
        /// drawn with a post-light shader.
        /// </summary>
        public static readonly Graphic StellaBaseA = GraphicDatabase.Get<Graphic_AtzldoirStellaA>("Things/Special/AtzldoirStella/A", ShaderDatabase.TransparentPostLight, Vector2.one, Color.white);
        public static readonly Graphic StellaBaseB = GraphicDatabase.Get<Graphic_AtzldoirStellaB>("Things/Special/AtzldoirStella/B", ShaderDatabase.TransparentPostLight, Vector2.one, Color.white);

        /// <summary>
        /// Glow A and B animate in step with the base frames, while C and D are single textures
        /// whose alpha pulses on its own.
        /// </summary>
        public static readonly Graphic StellaGlowA = GraphicDatabase.Get<Graphic_AtzldoirStellaGlowA>("Things/Special/Overlay_AtzldoirStella/A", ShaderDatabase.MoteGlow, Vector2.one, Color.white);
        public static readonly Graphic StellaGlowB = GraphicDatabase.Get<Graphic_AtzldoirStellaGlowB>("Things/Special/Overlay_AtzldoirStella/B", ShaderDatabase.MoteGlow, Vector2.one, Color.white);
        public static readonly Graphic StellaGlowC = GraphicDatabase.Get<Graphic_AtzldoirStellaGlow>("Things/Special/Overlay_AtzldoirStella/Overlay_AtzldoirStellaC", ShaderDatabase.MoteGlow, Vector2.one, Color.white);
        public static readonly Graphic StellaGlowD = GraphicDatabase.Get<Graphic_AtzldoirStellaGlow>("Things/Special/Overlay_AtzldoirStella/Overlay_AtzldoirStellaD", ShaderDatabase.MoteGlow, Vector2.one, Color.white);

        /// <summary>
        /// These are 64 vertical offsets for the bob, indexed by PostDraw. They start at 0.225,
        /// peak at 0.3 at index 16, fall to 0.15 at index 48 and climb back, so the cycle wraps
        /// without a jump.
        /// </summary>
        public static float[] WaveTable = new float[]
        {
            0.225f, 0.2324f, 0.2396f, 0.2468f, 0.2537f, 0.2604f, 0.2667f, 0.2726f,
            0.278f, 0.283f, 0.2874f, 0.2911f, 0.2943f, 0.2968f, 0.2986f, 0.2996f,
            0.3f, 0.2996f, 0.2986f, 0.2968f, 0.2943f, 0.2911f, 0.2874f, 0.283f,
            0.278f, 0.2726f, 0.2667f, 0.2604f, 0.2537f, 0.2468f, 0.2396f, 0.2324f,
            0.225f, 0.2176f, 0.2104f, 0.2032f, 0.1963f, 0.1896f, 0.1833f, 0.1774f,
            0.172f, 0.167f, 0.1626f, 0.1589f, 0.1557f, 0.1532f, 0.1514f, 0.1504f,
            0.15f, 0.1504f, 0.1514f, 0.1532f, 0.1557f, 0.1589f, 0.1626f, 0.167f,
            0.172f, 0.1774f, 0.1833f, 0.1896f, 0.1963f, 0.2032f, 0.2104f, 0.2176f
        };

        /// <summary>
        /// Both periods are 8 ticks, so the frame counter and the wave counter in PostDraw always
        /// hold the same value.
        /// </summary>
        private const int TicksPerFrame = 8;
        // 파라미터 돌아가는 주기
        private const int TicksPerZLv = 8;

        /// <summary>
        /// When this is null the parent has no switch and the lamp is treated as always on.
        /// </summary>
        protected CompFlickable flickableComp;
        private bool AllowSeasonParticle = false; // 계절별 파티클

        /// <summary>
        /// Filled on spawn and on every rare tick, and read by the inspect string.
        /// </summary>
        private Season mapSeason;
        private Quadrum mapQuadrum;


        public override void CompTickRare()
        {
            base.CompTickRare();

            // The season uses the full longitude and latitude, while the quadrum uses only the
            // longitude (x).
            Vector2 map_pos = Find.WorldGrid.LongLatOf(this.parent.Map.Tile);
            mapSeason = GenDate.Season(Find.TickManager.TicksAbs, map_pos);
            mapQuadrum = GenDate.Quadrum(Find.TickManager.TicksAbs, map_pos.x);

            // Season and quadrum are updated before this check, so the inspect string stays
            // current even while the lamp is off.
            if (flickableComp != null && !flickableComp.SwitchIsOn)   // 꺼진 상태이면 실행 안해
                return;

            Vector3 DPos = this.parent.DrawPos;
            // 0.225 is WaveTable's first and mid value, so particles start near the star's average
            // bob height.
            DPos.z += 0.225f;
            
            LFMoteMaker.ThrowParticle_StellaLampGlowCirc(DPos, this.parent.Map, 1f);
            LFMoteMaker.ThrowParticle_StellaLampGlowFall(DPos, this.parent.Map, 0.1f);
            if(AllowSeasonParticle)
                LFMoteMaker.ThrowParticle_StellaLampGlowSeason(DPos, this.parent.Map, 0.2f, mapSeason);
        }

        public override void PostDraw()
        {
            base.PostDraw();
            Vector3 offset = this.parent.DrawPos;
            // Raises the draw altitude slightly, so the star and glows are drawn above the
            // parent's own graphic.
            offset.y += 0.046875f;

            int absTicks = Find.TickManager.TicksGame;
            int UPerF = absTicks / TicksPerFrame;
            int UPerD = absTicks / TicksPerZLv;

            // Example at TicksGame 1000: UPerD is 125 and OperD is 61, so the star rises by
            // WaveTable[61] = 0.2032.
            int OperD = UPerD % 64;

            // These are copied before the bob is added, so the trailing overlays start from the
            // unbobbed position.
            Vector3 DPos1 = offset;
            Vector3 DPos2 = offset;
            offset.z += WaveTable[OperD];

            // Values 0 to 7 select the A graphics and 8 to 15 the B graphics, each half lasting 64
            // ticks. This matches the frame ranges the A and B graphic classes compute for
            // themselves.
            int OperF = UPerF % 16;
            if (OperF < 8)
            {
                StellaBaseA.Draw(offset, Rot4.North, this.parent); // 별
                // When the lamp is off, only the star is drawn; this return also skips glows C and
                // D below.
                if (flickableComp != null && !flickableComp.SwitchIsOn)   // 꺼진 상태이면 실행 안해
                    return;
                StellaGlowA.Draw(offset, Rot4.North, this.parent); // 빛
            }
            else
            {
                StellaBaseB.Draw(offset, Rot4.North, this.parent);
                if (flickableComp != null && !flickableComp.SwitchIsOn)   // 꺼진 상태이면 실행 안해
                    return;
                StellaGlowB.Draw(offset, Rot4.North, this.parent);
            }
            // Adding 56 or 52 modulo 64 reads the wave 8 or 12 steps behind the star, so C and D
            // trail it. At OperD 61 they read indices 53 (0.1589) and 49 (0.1504).
            int tDPosOpt = (OperD + 56) % 64;
            int tDPosOpt2 = (OperD + 52) % 64;
            DPos1.z += WaveTable[tDPosOpt];
            DPos2.z += WaveTable[tDPosOpt2];
            StellaGlowC.Draw(DPos1, Rot4.North, this.parent);
            StellaGlowD.Draw(DPos2, Rot4.North, this.parent);
        }
        #region 계절 체크 부분
        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            // This must be cached here, because CompTickRare and PostDraw rely on it to decide
            // on/off.
            flickableComp = parent.GetComp<CompFlickable>();

            Vector2 map_pos = Find.WorldGrid.LongLatOf(this.parent.Map.Tile);
            mapSeason = GenDate.Season(Find.TickManager.TicksAbs, map_pos);
            mapQuadrum = GenDate.Quadrum(Find.TickManager.TicksAbs, map_pos.x);
        }
        public override void PostExposeData()
        {
            base.PostExposeData();
            // Only the toggle is persisted, and it defaults to false on old saves.
            Scribe_Values.Look(ref AllowSeasonParticle, "AllowSeasonParticle", false, false);
        }
        public override string CompInspectStringExtra()
        {
            // Returning null when unspawned adds no line to the inspector.
            if (this.parent.Spawned)
            {
                string b = AllowSeasonParticle ? "ON" : "OFF";
                return mapQuadrum.Label() + ", " +
                    mapSeason.LabelCap() + "\n" + "txt_LFSeasonalEffect".Translate() + ": " + b;
            }
            return null;
        }
        public override System.Collections.Generic.IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            foreach (Gizmo c in base.CompGetGizmosExtra())
            {
                yield return c;
            }
            var command_Action = new Command_Action
            {
                action = delegate ()
                {
                    // Flipping the flag takes effect on the next rare tick, when seasonal
                    // particles are thrown or not.
                    AllowSeasonParticle = !AllowSeasonParticle;
                }
            };
            command_Action.defaultLabel = "?";
            command_Action.defaultDesc = "txt_LFSeasonalEffectToggle".Translate();
            // Passing false for the failure report means a missing icon texture is not logged.
            command_Action.icon = ContentFinder<Texture2D>.Get("Things/Empty", false);
            yield return command_Action;
        }
        #endregion
    }
}
