/*
 * Lets colony prisoners with the prison-labor add-on use certain things in their own cell even
 * when those things are marked forbidden.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace AutoPrisonProcessing;

[HarmonyPatch(typeof(ForbidUtility), nameof(ForbidUtility.IsForbidden), typeof(Thing), typeof(Pawn))]
internal static class Patch_ForbidUtility_IsForbidden
{
    private static void Postfix(Thing t, Pawn pawn, ref bool __result)
    {
        // Only turns a forbidden result into allowed. It never forbids anything.
        if (!__result)
        {
            return;
        }

        if (PrisonerProcessingUtility.ShouldAllowPrisonLaborUse(t, pawn))
        {
            __result = false;
        }
    }
}
