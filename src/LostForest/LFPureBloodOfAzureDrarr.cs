/*
 * Gives pawns whose def is in CommonData.DragoniaDefs a damage-absorbing ward, permanent racial
 * hediffs, automatic recovery from mental states and a quest-offer interaction. Ward state is
 * carried by three fields: DrarrWardHP, WardEnabled and WardRecovering. PostPreApplyDamage drains
 * the ward and breaks it at 0. CompTickRare restarts recovery once more than WardRedeployInterval
 * ticks have passed since the break, and re-enables the ward only at full HP. CompTick refills HP
 * at a rate scaled by CastingFactor, the product of consciousness and talking. Spawning and
 * despawning also set and clear bits of LF_WorldManager.DragoniaSpawnState.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;
using UnityEngine;

namespace LostForest
{
    public class CompProperties_LFPureBloodOfAzureDrarr : CompProperties
    {
        public CompProperties_LFPureBloodOfAzureDrarr()
        {
            this.compClass = typeof(CompLFPureBloodOfAzureDrarr);
        }
    }

    public class CompLFPureBloodOfAzureDrarr : ThingComp
    {
        public CompProperties_LFPureBloodOfAzureDrarr Props
        {
            get
            {
                return (CompProperties_LFPureBloodOfAzureDrarr)this.props;
            }
        }

        public bool Disabled = false;

        /// <summary>
        /// Only saved and loaded here; nothing in this class reads it.
        /// </summary>
        public DrarrLanguages castingLanguage;

        public bool HoldQuest_GaitOfAncientOne = false;

        /// <summary>
        /// -1 marks a ward never set up. PostSpawnSetup replaces it with full HP.
        /// </summary>
        public float DrarrWardHP = -1f;

        private Pawn Me = null;

        /// <summary>
        /// Product of consciousness and talking levels, refreshed on each rare tick and after
        /// damage. 0 until first computed, and at 0 the ward does not refill.
        /// </summary>
        private float CastingFactor = 0f;

        public const float DrarrWardMaxHP = 100f;

        private const float RecoverWardHPPerTick = 0.04f;

        private const int WardRedeployInterval = 500;

        private int LastWardBrokenTick = 0;

        public bool WardEnabled = false;

        /// <summary>
        /// Stays true while the ward is up, so CompTick keeps topping HP back up to the maximum
        /// between hits.
        /// </summary>
        public bool WardRecovering = false;

        public override void CompTick()
        {
            base.CompTick();
            if (WardRecovering)
            {
                // At full capacities the ward gains 0.04 HP per tick, so 0 to 100 takes 2500
                // ticks. With consciousness 0.8 and talking 0.5 the rate is 0.016 per tick.
                DrarrWardHP = Mathf.Min(DrarrWardHP + RecoverWardHPPerTick * CastingFactor, DrarrWardMaxHP);
            }
        }

        public override void CompTickRare()
        {
            base.CompTickRare();
            if (Disabled)
            {
                return;
            }
            if (!WardEnabled)
            {
                // Recovery begins only once more than 500 ticks have passed since the ward broke.
                // Until then WardRecovering stays false and CompTick adds nothing.
                WardRecovering = Find.TickManager.TicksGame - LastWardBrokenTick > WardRedeployInterval;
            }

            // The ward comes back only at full HP. A partly refilled ward absorbs nothing.
            if (WardRecovering && DrarrWardHP >= DrarrWardMaxHP)
            {
                WardEnabled = true;
            }

            CalcCastingSpeed();

            var hediff = Me.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFPureBloodOfAzureDrarr);
            if (hediff != null)
            {
                // Both racial hediffs are pinned at severity 0.5 every rare tick, and re-added if
                // removed.
                hediff.Severity = 0.5f;
            }
            else
            {
                var severity = HediffMaker.MakeHediff(LFHediffDefOf.Hed_LFPureBloodOfAzureDrarr, Me);
                Me.health.AddHediff(severity);
            }

            hediff = Me.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFEyeOfTheDrarrAzure);
            if (hediff != null)
            {
                hediff.Severity = 0.5f;
            }
            else
            {
                var severity = HediffMaker.MakeHediff(LFHediffDefOf.Hed_LFEyeOfTheDrarrAzure, Me);
                Me.health.AddHediff(severity);
            }

            // Any mental state is cancelled by this rare tick. The pawn's jobs are cleared, a
            // message is posted and a retreat job is forced when AI.MakeRetreatJobAnimal returns
            // one.
            if (Me.InMentalState)
            {
                Me.mindState.mentalStateHandler.Reset();
                Me.mindState.mentalBreaker.Notify_RecoveredFromMentalState();
                Me.jobs.StopAll();
                Messages.Message("MSG_RecoverdSanityOnOnesOwn".Translate(Me.Label), Me, MessageTypeDefOf.NeutralEvent);

                Job job = AI.MakeRetreatJobAnimal(Me, 12f);
                if (job != null)
                {
                    Me.jobs.StartJob(job, JobCondition.InterruptForced, null, false, true);
                }
            }

        }

        public override void PostPreApplyDamage(DamageInfo dinfo, out bool absorbed)
        {
            base.PostPreApplyDamage(dinfo, out absorbed);
            if (Disabled)
            {
                return;
            }
            if (WardEnabled)
            {
                // Damage costs the ward five times its amount, and the hit is absorbed only if
                // that cost is below the remaining HP. Example: at 100 HP, a 15 damage hit costs
                // 75 and is absorbed, leaving 25. A following 10 damage hit costs 50, is not
                // absorbed, and breaks the ward.
                absorbed = dinfo.Amount * 5f < DrarrWardHP;
                DrarrWardHP -= dinfo.Amount * 5f;
                if (DrarrWardHP <= 0f)
                {
                    DrarrWardHP = 0f;
                    WardEnabled = false;
                    WardRecovering = false;
                    // Breaking stamps the tick from which CompTickRare measures the 500-tick
                    // redeploy delay.
                    LastWardBrokenTick = Find.TickManager.TicksGame;
                }
            }
        }

        public override void PostPostApplyDamage(DamageInfo dinfo, float totalDamageDealt)
        {
            base.PostPostApplyDamage(dinfo, totalDamageDealt);
            if (Me.Dead)
            {
                return;
            }
            CalcCastingSpeed();
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            foreach (var g in base.CompGetGizmosExtra())
            {
                yield return g;
            }
            if (!Disabled)
            {
                yield return new Gizmo_LFDrarrWardInfo
                {
                    pawnsComp = this,
                    disabled = false
                };
            }
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref castingLanguage, "castingLanguage");
            Scribe_Values.Look(ref LastWardBrokenTick, "LastWardBrokenTick");
            // When loading saves that lack these keys, the ward defaults to full HP, enabled and
            // recovering.
            Scribe_Values.Look(ref DrarrWardHP, "DrarrWardHP", DrarrWardMaxHP, false);
            Scribe_Values.Look(ref WardRecovering, "WardRecovering", true, false);
            Scribe_Values.Look(ref WardEnabled, "WardEnabled", true, false);
            Scribe_Values.Look(ref HoldQuest_GaitOfAncientOne, "HoldQuest_GaitOfAncientOne");
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            Me = (Pawn)parent;
            // For a non-Dragonia pawn only Disabled is set. The else branch below still runs when
            // Me is null.
            if (Me != null && !CommonData.DragoniaDefs.Any(x => x == Me.def))
            {
                Disabled = true;
                Log.Message(message: $"CompLFPureBloodOfAzureDrarr is specific for Dragonia.", false);
            }
            else
            {
                ///status
                {
                    // First spawn only: a loaded value of 0 or more is kept as it is.
                    if (DrarrWardHP < 0f)
                    {
                        DrarrWardHP = DrarrWardMaxHP;
                        WardEnabled = true;
                        WardRecovering = true;
                    }
                    CalcCastingSpeed();

                    var hediff = Me.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFPureBloodOfAzureDrarr);
                    if (hediff == null)
                    {
                        var severity = HediffMaker.MakeHediff(LFHediffDefOf.Hed_LFPureBloodOfAzureDrarr, Me);
                        Me.health.AddHediff(severity);
                    }

                    hediff = Me.health.hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFEyeOfTheDrarrAzure);
                    if (hediff == null)
                    {
                        var severity = HediffMaker.MakeHediff(LFHediffDefOf.Hed_LFEyeOfTheDrarrAzure, Me);
                        Me.health.AddHediff(severity);
                    }


                    var world_manager = Find.World.GetComponent<LF_WorldManager>();
                    if (world_manager != null)
                    {
                        // Bit 0 of DragoniaSpawnState is set while the pawn is spawned.
                        // PostDeSpawn clears it again.
                        world_manager.DragoniaSpawnState |= 0b_0000_0001;
                    }
                }
            }
        }

        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            Me = (Pawn)parent;
            if (Me != null && !CommonData.DragoniaDefs.Any(x => x == Me.def))
            {
                Disabled = true;
                Log.Message(message: $"CompLFPureBloodOfAzureDrarr is specific for Dragonia.", false);
            }
        }


        public override void PostDeSpawn(Map map)
        {
            base.PostDeSpawn(map);
            var world_manager = Find.World.GetComponent<LF_WorldManager>();
            // Clears bit 0 again and, if the pawn died, sets bit 2, leaving the other bits
            // unchanged.
            world_manager.DragoniaSpawnState &= 0b_1111_1110;
            if (Me.Dead)
            {
                world_manager.DragoniaSpawnState |= 0b_0000_0100;
            }
        }


        public override void PostDraw()
        {
            base.PostDraw();
            if (HoldQuest_GaitOfAncientOne && AI.CanInteractNow(Me))
            {
                Me.Map.overlayDrawer.DrawOverlay(Me, OverlayTypes.QuestionMark);
            }
        }

        public override IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn)
        {
            // Both the quest flag and the Dragonia's own interactability are required, plus a
            // player-faction tool-using pawn free for casual interaction.
            var valid =
                   HoldQuest_GaitOfAncientOne
                && AI.CanInteractNow(Me)

                && selPawn.Faction != null && selPawn.Faction.IsPlayer
                && selPawn.RaceProps.ToolUser
                && selPawn.CanCasuallyInteractNow()
                ;

            if (valid)
            {
                // Unreachable or reserved targets still get a menu entry, but with a null action,
                // so it only shows the reason.
                if (!selPawn.CanReach(Me, PathEndMode.Touch, Danger.Deadly))
                {
                    yield return new FloatMenuOption("InteractingPawnWith".Translate(Me.KindLabel) + " (" + "NoPath".Translate() + ")", null);
                }
                else if (!selPawn.CanReserve(Me))
                {
                    yield return new FloatMenuOption("InteractingPawnWith".Translate(Me.KindLabel) + " (" + "Reserved".Translate() + ")", null);
                }
                else
                {
                    FloatMenuOption floatMenuOption = new FloatMenuOption("InteractingPawnWith".Translate(Me.KindLabel), delegate
                    {
                        // Reachability and reservation are checked again at click time, because
                        // the menu may be chosen some time after it was built.
                        if (selPawn.CanReserveAndReach(Me, PathEndMode.Touch, Danger.Deadly))
                        {
                            selPawn.jobs.StartJob(new Job(LFJobDefOf.LFJob_InteractWith, Me), JobCondition.InterruptForced, null, false, true);
                        }
                    }, MenuOptionPriority.Default, null, null, 0f, null, null);
                    yield return floatMenuOption;
                }
            }
        }

        private void CalcCastingSpeed()
        {
            CastingFactor
                = 1f
                * Me.health.capacities.GetLevel(PawnCapacityDefOf.Consciousness)
                * Me.health.capacities.GetLevel(PawnCapacityDefOf.Talking)
                ;
        }
    }
}
