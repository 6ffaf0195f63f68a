/*
 * Rewrites the IL of PawnRenderer.RenderPawnInternal so that every argument is first handed to
 * RenderPawnInternalPatch, just before the AllResolved getter on the pawn graphic set is called. A
 * false result ends the original method there, and true lets it continue. The transpiler finds the
 * insertion point, moves jump labels onto the new code, and logs a warning if the call is not
 * found.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Verse;

namespace LF_HarmonyPatche;

[HarmonyPatch(typeof(PawnRenderer), "RenderPawnInternal", new[]
{
    typeof(Vector3),
    typeof(float),
    typeof(bool),
    typeof(Rot4),
    typeof(Rot4),
    typeof(RotDrawMode),
    typeof(bool),
    typeof(bool),
    typeof(bool)
})]
internal class RenderPawnInternal_Transpiler
{
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions, ILGenerator iL)
    {
        var label = iL.DefineLabel();
        var list = Enumerable.ToList(instructions);
        var matchIdx = -1;
        for (var i = 0; i < list.Count; i++)
            if (list[i].opcode == OpCodes.Callvirt &&
                (MethodInfo)list[i].operand == typeof(PawnGraphicSet).GetMethod("get_AllResolved"))
            {
                // The new code goes two instructions before the matched call, and only the first
                // match is used.
                matchIdx = i - 2;
                break;
            }

        if (matchIdx >= 0)
        {
            // The new first instruction takes over the labels of the instruction it displaces, so
            // branches that jumped there now run the patch call first. Clearing the old labels
            // keeps each label defined once.
            var codeInstruction = new CodeInstruction(OpCodes.Ldarg_0)
            {
                labels = GenList.ListFullCopy(list[matchIdx].labels)
            };
            list[matchIdx].labels.Clear();
            // Ldarg_0 is the renderer instance and Ldarg_1 to 9 are the nine parameters in
            // attribute order. Brtrue_S skips Ret when the patch returns true and lands on the
            // labelled Nop.
            list.InsertRange(matchIdx, new List<CodeInstruction>
            {
                codeInstruction,
                new CodeInstruction(OpCodes.Ldarg_1),
                new CodeInstruction(OpCodes.Ldarg_2),
                new CodeInstruction(OpCodes.Ldarg_3),
                new CodeInstruction(OpCodes.Ldarg_S, 4),
                new CodeInstruction(OpCodes.Ldarg_S, 5),
                new CodeInstruction(OpCodes.Ldarg_S, 6),
                new CodeInstruction(OpCodes.Ldarg_S, 7),
                new CodeInstruction(OpCodes.Ldarg_S, 8),
                new CodeInstruction(OpCodes.Ldarg_S, 9),
                new CodeInstruction(OpCodes.Call,
                    AccessTools.Method(typeof(RenderPawnInternal_Transpiler), "RenderPawnInternalPatch")),
                new CodeInstruction(OpCodes.Brtrue_S, label),
                new CodeInstruction(OpCodes.Ret),
                new CodeInstruction(OpCodes.Nop)
                {
                    labels = [label]
                }
            });
        }
        else
        {
            // With no match, the instruction list is returned unchanged.
            Log.Warning("LostForest RenderPawnInternal_Transpiler failed!");
        }

        return list;
    }

    // Receives the renderer and the nine original arguments, and returns true, so the original
    // method always carries on.
    public static bool RenderPawnInternalPatch(PawnRenderer instance, Vector3 rootLoc, float angle, bool renderBody,
        Rot4 bodyFacing, Rot4 headFacing, RotDrawMode bodyDrawType, bool portrait, bool headStump, bool invisible)
    {
        var value = Traverse.Create(instance).Field("pawn").GetValue<Pawn>();
        return true;
    }
}
