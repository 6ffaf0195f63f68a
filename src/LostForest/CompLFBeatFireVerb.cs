/*
 * A comp, registered through its properties class, that gives each thing its own beat-fire verb
 * instance and sets the verb's caster to the thing on every spawn, including after a load.
 */
using Verse;

namespace LostForest {

	public class CompProperties_LFBeatFireVerb:CompProperties {

		public CompProperties_LFBeatFireVerb() {
			this.compClass = typeof(CompLFBeatFireVerb);
		} 

	}

	public class CompLFBeatFireVerb : ThingComp {

		public Verb_LFBeatFire verb = new Verb_LFBeatFire();
		public override void PostSpawnSetup(bool respawningAfterLoad) {

			base.PostSpawnSetup(respawningAfterLoad);
			verb.caster = parent;

		}

		public CompProperties_LFBeatFireVerb Props => (CompProperties_LFBeatFireVerb)props;


	}

}
