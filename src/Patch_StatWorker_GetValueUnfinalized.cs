/*
 * Slows walking speed for any pawn wearing leg shackles, using the slowdown set by the player.
 */
using System;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace AutoPrisonProcessing;

[HarmonyPatch(typeof(StatWorker), nameof(StatWorker.GetValueUnfinalized))]
internal static class Patch_StatWorker_GetValueUnfinalized
{
    /// <summary>
    /// The worker's stat is private, so it is read through reflection on each call.
    /// </summary>
    private static readonly FieldInfo StatField = AccessTools.Field(typeof(StatWorker), "stat");

    private static void Postfix(StatWorker __instance, StatRequest req, ref float __result)
    {
        if (ReferenceEquals(StatField.GetValue(__instance), StatDefOf.MoveSpeed) &&
            req.HasThing &&
            req.Thing is Pawn pawn &&
            PrisonerProcessingUtility.IsWearingLegShackles(pawn))
        {
            float slowdown = AutoPrisonProcessingMod.Settings?.shackleSlowdown ?? 0.40f;
            // With the default slowdown of 0.40, speed is multiplied by 0.6. A slowdown of 0.95 or
            // more is clamped, so speed never drops below 5% of its value.
            __result *= Math.Max(0.05f, 1f - slowdown);
        }
    }
}
