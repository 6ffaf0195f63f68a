/*
 * Drives a toggled "adrenaline burst" for pawns whose def is in CommonData.AdrenalineBursterDefs;
 * other pawns get Disabled set and the comp does nothing further. The player switches the burst on
 * through the gizmo, which only flips AdrenalineBurstIsActive. CompTickRare then turns that flag
 * into hediffs: while active it replaces metabolic saving with a growing burst hediff, and while
 * inactive it decays the burst and builds metabolic saving back up. The burst ends on its own at
 * severity 1, or when the pawn dies, is downed or falls asleep. Each end stamps LastActivateTick,
 * which the gizmo uses for a 600-tick cooldown.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.Sound;
using Verse.AI;
using Verse.AI.Group;
using UnityEngine;

namespace LostForest
{
    public class CompProperties_LFPredatorBeastWarrior : CompProperties
    {
        public CompProperties_LFPredatorBeastWarrior()
        {
            compClass = typeof(CompLFPredatorBeastWarrior);
        }
    }

    public class CompLFPredatorBeastWarrior : ThingComp
    {
        /// <summary>
        /// Set from parent in both Initialize and PostSpawnSetup; null if the parent is not a Pawn.
        /// </summary>
        private Pawn Me = null;
        private bool Disabled = false;

        private bool AdrenalineBurstIsActive = false;
        /// <summary>
        /// Game tick when the burst last ended; -1 until then, so the cooldown counts as already
        /// elapsed once the game is past tick 598.
        /// </summary>
        private int LastActivateTick = -1;
        private const int SkillCoolDown = 600;
        /// <summary>
        /// The same step is used for the burst's growth and metabolic saving's growth, and as the
        /// starting severity of each new hediff.
        /// </summary>
        private const float severityPerRareTick = 0.05f;
        public CompProperties_LFPredatorBeastWarrior Props => (CompProperties_LFPredatorBeastWarrior)props;

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref AdrenalineBurstIsActive, "AdrenalineBurstIsActive");
            // Saved with a -1 default and forced, so a value of -1 is still written rather than
            // skipped.
            Scribe_Values.Look(ref LastActivateTick, "AdrenalineBurst_LastActivateTick", -1, true);
        }

        public override void CompTickRare()
        {
            base.CompTickRare();
            if (Disabled)
                return;
            var map = parent.Map;
            if (map != null)
            {
                var hediffSet = Me.health.hediffSet;
                var hediff_metabolicSaving = hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFMetabolicSaving);
                var hediff_AdrenalineBurst = hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFAdrenalineBurst);

                // At most one hediff change happens per rare tick. Switching on while metabolic
                // saving exists spends one tick just removing it, and the burst only appears on
                // the next tick.
                if (AdrenalineBurstIsActive)
                {
                    if (hediff_metabolicSaving != null)
                    {
                        Me.health.RemoveHediff(hediff_metabolicSaving);
                    }
                    else if (hediff_AdrenalineBurst != null)
                    {
                        hediff_AdrenalineBurst.Severity += severityPerRareTick;
                    }
                    else
                    {
                        // New burst starts at 0.05. Later ticks add 0.05 each, so severity 1 is
                        // reached after about 20 rare ticks of activity.
                        var severity = HediffMaker.MakeHediff(LFHediffDefOf.Hed_LFAdrenalineBurst, Me);
                        severity.Severity = severityPerRareTick;
                        Me.health.AddHediff(severity);
                    }
                }
                else
                {
                    if (hediff_AdrenalineBurst != null)
                    {
                        // Cool-down phase: from severity 1 the hediff loses 0.025 per rare tick,
                        // which takes about seven rare ticks to reach 0.825, and is then removed
                        // outright. While it exists the gizmo stays disabled as overheated.
                        if (hediff_AdrenalineBurst.Severity > 0.825f)
                        {
                            hediff_AdrenalineBurst.Severity -= 0.025f;
                        }
                        else
                        {
                            Me.health.RemoveHediff(hediff_AdrenalineBurst);
                        }
                    }
                    else if (hediff_metabolicSaving != null)
                    {
                        hediff_metabolicSaving.Severity += severityPerRareTick;
                    }
                    else
                    {
                        var severity = HediffMaker.MakeHediff(LFHediffDefOf.Hed_LFMetabolicSaving, Me);
                        severity.Severity = severityPerRareTick;
                        Me.health.AddHediff(severity);
                    }
                }


                // The burst reference was fetched before the increment above and points to the
                // same object, so it sees this tick's new severity. A burst created this tick
                // leaves the variable null and skips the check.
                if (hediff_AdrenalineBurst?.Severity >= 1f)
                {
                    AdrenalineBurstIsActive = false;
                    LastActivateTick = Find.TickManager.TicksGame;
                }

                // Any incapacity also ends the burst and starts the cooldown, even if it was never
                // active.
                if (Me.Dead || Me.Downed || !Me.Awake())
                {
                    AdrenalineBurstIsActive = false;
                    LastActivateTick = Find.TickManager.TicksGame;
                }
            }
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            foreach (var g in base.CompGetGizmosExtra())
            {
                yield return g;
            }
            // The gizmo is offered only for player-faction pawns that AI.CanInteractNow accepts.
            if (!Disabled && Me.Faction != null && Me.Faction.IsPlayer && AI.CanInteractNow(Me))
            {
                ///skill:AdrenalineBurst
                var hediff_AdrenalineBurst = Me.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFAdrenalineBurst);
                var percent = hediff_AdrenalineBurst != null ? $"({(hediff_AdrenalineBurst.Severity.ToStringPercent("F0"))})" : "";

                // Non-negative once SkillCoolDown ticks have passed since LastActivateTick.
                // Example: deactivated at tick 10000, checked at 10300, gives 10300-10000-600 =
                // -300, so it is still cooling.
                var coolDownTick = Find.TickManager.TicksGame - LastActivateTick - SkillCoolDown;
                // The action closes over hediff_AdrenalineBurst and coolDownTick as they were when
                // the gizmo was built, not when it is clicked.
                var skill_1 = new Command_Action
                {
                    action = () =>
                    {
                        if (AdrenalineBurstIsActive)
                        {
                            // Manual cancel removes a burst still under 0.8. A stronger one is
                            // left in place for CompTickRare to decay and then remove.
                            if (hediff_AdrenalineBurst?.Severity < 0.8f)
                                Me.health.RemoveHediff(hediff_AdrenalineBurst);
                            AdrenalineBurstIsActive = false;
                            LastActivateTick = Find.TickManager.TicksGame;
                        }
                        else
                        {
                            // Activation needs both no leftover burst hediff and an elapsed
                            // cooldown; either failure only plays the failed sound.
                            if ((hediff_AdrenalineBurst == null))
                            {
                                if (coolDownTick >= 0)
                                {
                                    AdrenalineBurstIsActive = true;
                                    SoundDefOf.Designate_Claim.PlayOneShotOnCamera();
                                }
                                else
                                {
                                    SoundDefOf.Designate_Failed.PlayOneShotOnCamera();
                                }
                            }
                            else
                            {
                                SoundDefOf.Designate_Failed.PlayOneShotOnCamera();
                            }
                        }
                    }
                };
                skill_1.defaultLabel = (AdrenalineBurstIsActive ? "txt_Skill_AdrenalineBurst_ActiveLabel".Translate() + percent : "txt_Skill_AdrenalineBurst_InactiveLabel".Translate());
                // SkillCoolDown / 60 is integer division, giving 10 for the 600-tick cooldown.
                skill_1.defaultDesc = "txt_Skill_AdrenalineBurst_Desc".Translate(SkillCoolDown / 60);

                // Icons exist only for these two defs; any other allowed def keeps the
                // Command_Action default icon.
                if (Me.def == LFDefOf.LF_Glacia)
                {
                    skill_1.icon = AdrenalineBurstIsActive ? CommonTex.skill_AdrenalineBurst_ON_GH : CommonTex.skill_AdrenalineBurst_OFF_GH;
                }
                else if (Me.def == LFDefOf.LF_Flammelia)
                {
                    skill_1.icon = AdrenalineBurstIsActive ? CommonTex.skill_AdrenalineBurst_ON_FH : CommonTex.skill_AdrenalineBurst_OFF_FH;
                }

                if (hediff_AdrenalineBurst != null && !AdrenalineBurstIsActive)
                {
                    skill_1.disabled = true;
                    skill_1.disabledReason = "txt_Skill_AdrenalineBurst_Overheated".Translate();
                }
                else if (coolDownTick < 0 && !AdrenalineBurstIsActive)
                {
                    skill_1.disabled = true;
                    // Remaining cooldown shown in seconds with one decimal: -(-300)/60 gives
                    // "5.0".
                    skill_1.disabledReason = "txt_SkillNeedCoolDown".Translate(((-coolDownTick) / 60f).ToString("F1"));
                }
                yield return skill_1;
            }
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            Me = this.parent as Pawn;
            if (!CommonData.AdrenalineBursterDefs.Any(x => x == Me.def))
            {
                Disabled = true;
                Log.Message(message: $"CompLFBeastHumanWarrior is specific for Glacia or Flammelia.", false);
            }
        }

        /// <summary>
        /// Same def check as PostSpawnSetup. Running it here as well sets Disabled before the first
        /// tick.
        /// </summary>
        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            Me = this.parent as Pawn;
            if (!CommonData.AdrenalineBursterDefs.Any(x => x == Me.def))
            {
                Disabled = true;
                Log.Message(message: $"CompLFBeastHumanWarrior is specific for Glacia or Flammelia.", false);
            }
        }
    }
}
