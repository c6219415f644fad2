/*
 * Enlarges the prison-labor add-on's prisoner window so it fills nearly the whole screen when the
 * add-on is active.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Verse;

namespace AutoPrisonProcessing;

[HarmonyPatch]
internal static class Patch_PrisonLabor_PrisonerButtonWindow_RequestedTabSize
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
        var type = AccessTools.TypeByName("PrisonLabor.Core.MainButton_Window.PrisonerButtonWindow");
        var getter = type == null ? null : AccessTools.PropertyGetter(type, "RequestedTabSize");
        if (getter != null)
        {
            yield return getter;
        }
    }

    private static void Postfix(ref Vector2 __result)
    {
        if (!PrisonerProcessingUtility.IsPrisonLaborLoaded)
        {
            return;
        }

        // Each side only ever grows. On a 1920×1080 screen the window is at least 1888 wide and
        // 950 high, leaving 32 and 130 pixels of margin.
        __result = new Vector2(
            System.Math.Max(__result.x, UI.screenWidth - 32f),
            System.Math.Max(__result.y, UI.screenHeight - 130f));
    }
}
