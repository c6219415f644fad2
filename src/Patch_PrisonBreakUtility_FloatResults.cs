/*
 * Scales the results of the prison-break methods by how well a prisoner is restrained. Methods are
 * matched by name and return type, and the first pawn argument decides the factor.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using Verse;

namespace AutoPrisonProcessing;

[HarmonyPatch]
internal static class Patch_PrisonBreakUtility_FloatResults
{
    /// <summary>
    /// Picks every static method returning float whose lowercase name contains "prison" together
    /// with "break", "escape", "mtb" or "chance". If the type is absent, nothing is patched.
    /// </summary>
    private static IEnumerable<MethodBase> TargetMethods()
    {
        var type = AccessTools.TypeByName("RimWorld.PrisonBreakUtility");
        if (type == null)
        {
            yield break;
        }

        foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
        {
            if (method.ReturnType != typeof(float))
            {
                continue;
            }

            string name = method.Name.ToLowerInvariant();
            if (name.Contains("prison") && (name.Contains("break") || name.Contains("escape") || name.Contains("mtb") || name.Contains("chance")))
            {
                yield return method;
            }
        }
    }

    private static void Postfix(MethodBase __originalMethod, object[] __args, ref float __result)
    {
        // Calls with no pawn argument keep their result unchanged.
        Pawn pawn = __args?.OfType<Pawn>().FirstOrDefault();
        if (pawn == null)
        {
            return;
        }

        float multiplier = PrisonerProcessingUtility.EscapeChanceMultiplier(pawn);
        // A multiplier of almost exactly 1 means no restraints, so the result is left alone.
        if (System.Math.Abs(multiplier - 1f) < 0.001f)
        {
            return;
        }

        string methodName = __originalMethod.Name.ToLowerInvariant();
        // Interval-style values are divided and chance-style values are multiplied, so both move
        // toward fewer escapes. For example, a multiplier of 0.5 doubles an MTB of 30 days to 60
        // and halves a chance of 0.2 to 0.1.
        if (methodName.Contains("mtb") || methodName.Contains("interval") || methodName.Contains("days"))
        {
            __result /= multiplier;
        }
        else
        {
            __result *= multiplier;
        }
    }
}
