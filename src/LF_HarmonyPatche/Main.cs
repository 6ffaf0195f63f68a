/*
 * At startup, the static constructor applies every Harmony-attributed patch class in this assembly
 * under one Harmony id.
 */
using System.Reflection;
using HarmonyLib;
using Verse;

namespace LF_HarmonyPatche
{
	[StaticConstructorOnStartup]
	class Main
	{
		static Main()
		{
			Harmony harmony = new Harmony("LostForest.HarmonyPatch");
			harmony.PatchAll(Assembly.GetExecutingAssembly());
		}
	}
}
