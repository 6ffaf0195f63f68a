/*
 * Holds SiteCoreDef references that RimWorld's DefOf loader fills by field name.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace LostForest
{
	[DefOf]
	public static class LFSiteCoreDefOf
	{
		public static SiteCoreDef FindOutSurvivor;
		public static SiteCoreDef GaitOfAncientOne;
	}

}
