/*
 * Gives player-owned animals a Retreat button that asks AI.MakeRetreatJobAnimal for a retreat job
 * at distance 12 and starts it if one is returned. The parent pawn is cached at spawn.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace LostForest
{
	public class CompProperties_LFGeneralPawnComp : CompProperties
	{
		public CompProperties_LFGeneralPawnComp()
		{
			compClass = typeof(CompLFGeneralPawnComp);
		}
	}


	public class CompLFGeneralPawnComp : ThingComp
	{
		private Pawn Me;
		public CompProperties_LFGeneralPawnComp Props => (CompProperties_LFGeneralPawnComp)props;

		public override IEnumerable<Gizmo> CompGetGizmosExtra()
		{
			foreach (Gizmo item in base.CompGetGizmosExtra())
			{
				yield return item;
			}

			// The button shows only for player-faction animals that are not downed and not in any
			// mental state.
			if (Me.Faction != null && Me.Faction.IsPlayer
				&& Me.RaceProps.Animal && !Me.Downed && !Me.InMentalState)
			{
				yield return new Command_Action
				{
					defaultLabel = "txt_Retreat".Translate(),
					defaultDesc = "txt_GetOutOfBattleImmerdiately".Translate(),
					icon = CommonTex.skill_AnimalRetreat,
					action = delegate
					{
						Job job = AI.MakeRetreatJobAnimal(Me, 12f);

						// A null job means no retreat could be made, and the button then does
						// nothing.
						if (job != null)
						{
							Me.jobs.StartJob(job, JobCondition.InterruptOptional, null, false, true, null);
						}
					}
				};
			}
		}

		public override void PostSpawnSetup(bool respawningAfterLoad)
		{
			base.PostSpawnSetup(respawningAfterLoad);

			Me = (Pawn)parent;
		}
	}
}
