using System.Linq;
using System.Reflection;
using HarmonyLib;
using Xunit;

namespace LostForest.Tests
{
	public class HarmonyTargetTests : HostTest
	{
		/// <summary>
		/// Every patch class names a method the stand-in declares, with the argument types it lists, and every
		/// argument a patch method binds by name exists on that method.
		/// </summary>
		[Fact]
		public void EveryPatchTargetIsDeclaredWithThePatchesParameterNames()
		{
			var patchClasses = typeof(LostForestMod).Assembly.GetTypes().Where(t => HarmonyMethodExtensions.GetFromType(t).Any()).ToList();
			Assert.Equal(31, patchClasses.Count);
			foreach (var patchClass in patchClasses)
			{
				HarmonyMethod info = HarmonyMethod.Merge(HarmonyMethodExtensions.GetFromType(patchClass));
				MethodInfo target = AccessTools.DeclaredMethod(info.declaringType, info.methodName, info.argumentTypes);
				Assert.True(target != null, patchClass.Name + " finds no " + info.declaringType?.Name + "." + info.methodName);
				var names = target.GetParameters().Select(p => p.Name).ToList();
				foreach (var patch in patchClass.GetMethods(AccessTools.all).Where(m => m.Name == "Prefix" || m.Name == "Postfix"))
				{
					foreach (var p in patch.GetParameters().Where(p => !p.Name.StartsWith("__")))
					{
						Assert.True(p.Name.StartsWith("___") ? AccessTools.Field(target.DeclaringType, p.Name.Substring(3)) != null : names.Contains(p.Name), patchClass.Name + " binds " + p.Name);
					}
				}
			}
		}
	}
}
