/*
 * Adds a button to the parent thing that ends a party on its map right away. The button appears
 * only when some lord on the map is running a party toil. Clicking it sets a shared static flag
 * and attaches a fail condition to that toil. On its next check, the condition clears the flag and
 * gives the organizer a stage 1 memory and the other participants a stage 0 memory. It also posts
 * a message and returns true, which makes the toil fail.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace LostForest
{
	public class CompProperties_LFPartyExecutor : CompProperties
	{
		public CompProperties_LFPartyExecutor()
		{
			this.compClass = typeof(CompLFPartyExecutor);
		}
	}
    public class CompLFPartyExecutor : ThingComp
	{
        /// <summary>
        /// Static, so every instance shares it; it stays true from the click until the fail
        /// condition runs, and hides the button on all instances meanwhile.
        /// </summary>
        public static bool StopNow = false;

        public CompProperties_LFPartyExecutor Props
        {
            get
            {
                return (CompProperties_LFPartyExecutor)this.props;
            }
        }

        /// <summary>
        /// Returns the first lord, in list order, whose current toil is a party; organizer stays
        /// null when that lord's job is not a joinable party.
        /// </summary>
        private bool partyOnNow(out LordToil_Party pt, out Pawn organizer, out List<Pawn> participant)
        {
            pt = null;
            organizer = null;
            participant = null;
            foreach (Lord l in base.parent.Map.lordManager.lords)
            {
                LordToil_Party thisPt;
                if ((thisPt = (l.CurLordToil as LordToil_Party)) != null)
                {
                    pt = thisPt;
                    participant = l.ownedPawns;
                    LordJob_Joinable_Party lord;
                    if ((lord = l.LordJob as LordJob_Joinable_Party) != null) organizer = lord.Organizer;
                    return true;
                }
            }
            return false;
        }

        public override IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            Pawn organizer;
            LordToil_Party pt;
            List<Pawn> participant;
            if (StopNow || !partyOnNow(out pt, out organizer, out participant))
                yield break;
            var command = new Command_Action
            {
                action = delegate
                {
                    StopNow = true;
                    // Captures pt, organizer and participant from the moment of drawing the
                    // button, not of the click.
                    Func<Boolean> cond = delegate
                    {
                        // While the flag is clear this reports false, so the party keeps going.
                        if (!StopNow) return false;
                        // Clearing the flag first means the memories and message are given once,
                        // even if the condition is checked again.
                        StopNow = false;
                        Thought_Memory thought;
                        if(organizer != null)
                        {
                            thought = ThoughtMaker.MakeThought(LFThoughtDefOf.LF_Thought_PartyBroken, 1);
                            organizer.needs.mood.thoughts.memories.TryGainMemory(thought, null);
                            Messages.Message("MessagePartyCalledOff".Translate(), organizer, MessageTypeDefOf.NegativeEvent);
                        }
                        else
                        {
                            // With no organizer, the message points at the party's flag location
                            // instead.
                            Messages.Message("MessagePartyCalledOff".Translate(), new TargetInfo(pt.FlagLoc, pt.Map), MessageTypeDefOf.NegativeEvent);
                        }
                        thought = ThoughtMaker.MakeThought(LFThoughtDefOf.LF_Thought_PartyBroken, 0);
                        foreach (Pawn p in participant)
                        {
                            // The organizer is skipped because they already got the stage 1
                            // memory.
                            if(organizer != p) p.needs.mood.thoughts.memories.TryGainMemory(thought, null);
                        }
                        return true;
                    };
                    pt.AddFailCondition(cond);
                }
            };
            command.defaultLabel = "txt_StopPartyImmediately".Translate();
            command.defaultDesc = "txt_StopPartyImmediately_Desc".Translate();
            command.icon = CommonTex.stopParty;
            yield return command;
        }
    }
}
