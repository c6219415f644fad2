/*
 * At startup, applies every Harmony patch in this assembly and then looks up the optional defs.
 */
using HarmonyLib;
using Verse;

namespace AutoPrisonProcessing;

[StaticConstructorOnStartup]
public static class Bootstrap
{
    static Bootstrap()
    {
        new Harmony("zenvelix.autoprisonprocessing").PatchAll();
        PrisonerProcessingUtility.ResolveDefs();
    }
}
