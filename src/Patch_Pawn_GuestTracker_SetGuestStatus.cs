/*
 * After every change of guest status, makes sure that pawn has the prison-labor add-on's work
 * settings, such as when a pawn is captured.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace AutoPrisonProcessing;

[HarmonyPatch(typeof(Pawn_GuestTracker), nameof(Pawn_GuestTracker.SetGuestStatus))]
internal static class Patch_Pawn_GuestTracker_SetGuestStatus
{
    private static readonly FieldInfo PawnField = AccessTools.Field(typeof(Pawn_GuestTracker), "pawn");

    private static void Postfix(Pawn_GuestTracker __instance)
    {
        // The tracker's pawn is private, so it is read through reflection.
        Pawn pawn = (Pawn)PawnField.GetValue(__instance);
        PrisonerProcessingUtility.EnsurePrisonLaborEnabled(pawn);
    }
}
