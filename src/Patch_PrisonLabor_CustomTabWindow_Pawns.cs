/*
 * Replaces the pawn list in the prison-labor add-on's tab window with every living colony prisoner
 * on the current map. Each listed prisoner is also set up for labor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using Verse;

namespace AutoPrisonProcessing;

[HarmonyPatch]
internal static class Patch_PrisonLabor_CustomTabWindow_Pawns
{
    /// <summary>
    /// Harmony refuses a patch class that has no target, so the class is skipped when the add-on is
    /// absent.
    /// </summary>
    private static bool Prepare()
    {
        return TargetMethods().Any();
    }

    /// <summary>
    /// Yields nothing when the add-on's window type or its Pawns getter cannot be found, so nothing
    /// is patched.
    /// </summary>
    private static IEnumerable<MethodBase> TargetMethods()
    {
        var type = AccessTools.TypeByName("PrisonLabor.Core.MainButton_Window.CustomTabWindow");
        var getter = type == null ? null : AccessTools.PropertyGetter(type, "Pawns");
        if (getter != null)
        {
            yield return getter;
        }
    }

    private static void Postfix(ref IEnumerable<Pawn> __result)
    {
        if (!PrisonerProcessingUtility.IsPrisonLaborLoaded || Find.CurrentMap == null)
        {
            return;
        }

        List<Pawn> prisoners = Find.CurrentMap.mapPawns.PrisonersOfColony
            .Where(pawn => pawn != null && !pawn.Dead)
            .ToList();

        foreach (Pawn pawn in prisoners)
        {
            PrisonerProcessingUtility.EnsurePrisonLaborEnabled(pawn);
        }

        // The add-on's own list is discarded, and a list is built again each time the getter runs.
        __result = prisoners;
    }
}
