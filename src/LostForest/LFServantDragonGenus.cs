/*
 * Keeps a petite servant dragon loyal and sane and lets it carry a quest offer that expires. Each
 * rare tick it checks for a player-faction Dragonia on the map and, if one is present, keeps
 * Hed_LFSolidLoyalty at severity 1 or more. It cancels any mental state with a forced retreat. It
 * clears HoldingQuest once HoldingQuestTimeout ticks have passed after QuestHeldTick. While the
 * quest is held, PostDraw shows a question mark and CompFloatMenuOptions offers an interaction
 * job.
 */
using RimWorld;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;
using UnityEngine;

namespace LostForest
{
    public class CompProperties_LFServantDragonGenus : CompProperties
    {
        public CompProperties_LFServantDragonGenus()
        {
            this.compClass = typeof(CompLFServantDragonGenus);
        }
    }

    public class CompLFServantDragonGenus : ThingComp
    {
        public CompProperties_LFServantDragonGenus Props
        {
            get
            {
                return (CompProperties_LFServantDragonGenus)this.props;
            }
        }

        public bool Disabled = false;

        public bool HoldingQuest = false;

        /// <summary>
        /// -1 whenever no quest is held. The timeout counts from this tick.
        /// </summary>
        public int QuestHeldTick = -1;

        private Pawn Me = null;

        /// <summary>
        /// 180000 ticks, which is three in-game days at 60000 ticks per day.
        /// </summary>
        private const int HoldingQuestTimeout = 180000;


        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref HoldingQuest, "ServantDragonHoldingQuest");
            // Saved with a -1 default and forced, so -1 is still written.
            Scribe_Values.Look(ref QuestHeldTick, "ServantDragonQuestHeldTick", -1, true);
        }

        public override void CompTickRare()
        {
            base.CompTickRare();
            if (Disabled)
            {
                return;
            }
            if (!this.parent.Spawned)
            {
                return;
            }
            var map = this.parent.Map;
            if (map != null)
            {
                // A deferred query, so it is re-evaluated on each Any call in the loop below.
                var colonists = map.mapPawns.AllPawnsSpawned.Where(x => x.Faction != null && x.Faction.IsPlayer);

                var hediffSet = Me.health.hediffSet;

                foreach (var dragonia in CommonData.DragoniaDefs)
                {
                    // Stops at the first Dragonia def present. The hediff is handled at most once
                    // per rare tick, however many Dragonia pawns are present.
                    if (colonists.Any(x => x.def == dragonia))
                    {
                        var hediff = hediffSet?.GetFirstHediffOfDef(LFHediffDefOf.Hed_LFSolidLoyalty);
                        if (hediff != null)
                        {
                            // Raises severity to at least 1 but never lowers a higher value.
                            hediff.Severity = Mathf.Max(1f, hediff.Severity);
                        }
                        else
                        {
                            Me.health.AddHediff(LFHediffDefOf.Hed_LFSolidLoyalty);
                        }
                        break;
                    }
                }
            }

            // Runs even when the map check above fails, as long as the comp is enabled and
            // spawned.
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

            if (HoldingQuest)
            {
                // Example: quest held at tick 50000 expires on the first rare tick after tick
                // 230000.
                if (Find.TickManager.TicksGame > QuestHeldTick + HoldingQuestTimeout)
                {
                    HoldingQuest = false;
                    QuestHeldTick = -1;
                }
            }
        }

        public override void PostDraw()
        {
            base.PostDraw();
            // Unlike the Dragonia marker, this one also requires the dragon to be in the player's
            // faction.
            if (HoldingQuest && Me.Faction != null && Me.Faction.IsPlayer && AI.CanInteractNow(Me))
            {
                Me.Map.overlayDrawer.DrawOverlay(Me, OverlayTypes.QuestionMark);
            }
        }

        public override void PostSpawnSetup(bool respawningAfterLoad)
        {
            base.PostSpawnSetup(respawningAfterLoad);
            Me = this.parent as Pawn;
            // Only the exact LF_PetiteServantDragon def is accepted. Every other def disables the
            // comp.
            if (Me.def != LFDefOf.LF_PetiteServantDragon)
            {
                Disabled = true;
                Log.Message(message: $"CompLFServantDragonGenus is specific for petite servant dragons.", false);
            }
        }

        public override void Initialize(CompProperties props)
        {
            base.Initialize(props);
            Me = this.parent as Pawn;
            if (Me.def != LFDefOf.LF_PetiteServantDragon)
            {
                Disabled = true;
                Log.Message(message: $"CompLFServantDragonGenus is specific for petite servant dragons.", false);
            }
        }

        public override IEnumerable<FloatMenuOption> CompFloatMenuOptions(Pawn selPawn)
        {
            // Requires both sides to be player-faction; the selecting pawn must also be a tool
            // user able to interact casually.
            var validate =
                   HoldingQuest
                && Me.Faction != null && Me.Faction.IsPlayer
                && AI.CanInteractNow(Me)

                && selPawn.Faction != null && selPawn.Faction.IsPlayer
                && selPawn.RaceProps.ToolUser
                && selPawn.CanCasuallyInteractNow()
                ;


            if (validate)
            {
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
                        // Reachability and reservation are checked again when the option is
                        // clicked, since the menu may be chosen later than it was built.
                        if (selPawn.CanReserveAndReach(Me, PathEndMode.Touch, Danger.Deadly))
                        {
                            selPawn.jobs.StartJob(new Job(LFJobDefOf.LFJob_InteractWith, Me), JobCondition.InterruptForced, null, false, true);
                        }
                    }, MenuOptionPriority.Default, null, null, 0f, null, null);
                    yield return floatMenuOption;
                }
            }

        }
    }
}
