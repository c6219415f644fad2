/*
 * Catches any exception thrown while deciding whether a pawn may start a mech bill. It reports
 * "not allowed" instead of letting the error escape.
 */
using System;
using HarmonyLib;
using RimWorld;

namespace AutoPrisonProcessing;

[HarmonyPatch(typeof(Bill_Mech), nameof(Bill_Mech.PawnAllowedToStartAnew))]
internal static class Patch_Bill_Mech_PawnAllowedToStartAnew
{
    private static Exception Finalizer(Exception __exception, ref bool __result)
    {
        if (__exception != null)
        {
            __result = false;
            // Returning null means no exception is rethrown.
            return null;
        }

        return null;
    }
}
