/*
 * Stops the prison-labor add-on's prisoner component from drawing anything on the map, if that
 * method exists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;

namespace AutoPrisonProcessing;

[HarmonyPatch]
internal static class Patch_PrisonLabor_PrisonerComp_PostDraw
{
    /// <summary>
    /// Harmony refuses a patch class that has no target, so the class is skipped when the add-on is
    /// absent.
    /// </summary>
    private static bool Prepare()
    {
        return TargetMethods().Any();
    }

    private static IEnumerable<MethodBase> TargetMethods()
    {
        var type = AccessTools.TypeByName("PrisonLabor.Core.Components.PrisonerComp");
        var method = type == null ? null : AccessTools.Method(type, "PostDraw");
        if (method != null)
        {
            yield return method;
        }
    }

    private static bool Prefix()
    {
        // Returning false always skips the original PostDraw.
        return false;
    }
}
