/*
 * Gives a pawn that has the beat-fire comp a job targeting the fire returned by
 * AI.FindNearestFire, but only when AI.FireInHomeArea holds for its map. Pawns without the comp
 * are logged and get no job, and a null fire also gives no job.
 */
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;


namespace LostForest {
	public class JobGiver_LFAnimalBeatFire : ThinkNode_JobGiver {

		public override ThinkNode DeepCopy(bool resolve = true)
		{
			var jobGiver_AnimalBeatFire = (JobGiver_LFAnimalBeatFire)base.DeepCopy(resolve);
			return jobGiver_AnimalBeatFire;
		}

		protected override Job TryGiveJob(Pawn pawn)
		{
			var comp = pawn.GetComp<CompLFBeatFireVerb>();
			if (comp is null) {
				Log.Message(pawn + "haven't Verb_LFBeatFire");
				return null;
			}

			if (!AI.FireInHomeArea(pawn.Map)) {
				return null;
			}
			Fire fire = null;
			fire = (Fire)AI.FindNearestFire(pawn);
			if (fire != null) {
				 return new Job(LFJobDefOf.LFJob_AnimalBeatFire, fire);
			}
			return null;
		}
	}

}
