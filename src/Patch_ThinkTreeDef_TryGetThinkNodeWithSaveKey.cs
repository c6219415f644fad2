/*
 * With the prison-labor add-on active, replaces the game's lookup of a think node by save key with
 * a recursive search of the tree's root.
 */
using HarmonyLib;
using Verse;
using Verse.AI;

namespace AutoPrisonProcessing;

[HarmonyPatch(typeof(ThinkTreeDef), nameof(ThinkTreeDef.TryGetThinkNodeWithSaveKey))]
internal static class Patch_ThinkTreeDef_TryGetThinkNodeWithSaveKey
{
    private static bool Prefix(ThinkTreeDef __instance, int key, ref ThinkNode outNode, ref bool __result)
    {
        if (!PrisonerProcessingUtility.IsPrisonLaborLoaded)
        {
            return true;
        }

        // The out value is cleared first, so callers see null whenever no node matches.
        outNode = null;
        if (__instance?.thinkRoot != null)
        {
            foreach (ThinkNode node in __instance.thinkRoot.ThisAndChildrenRecursive)
            {
                if (node.UniqueSaveKey == key)
                {
                    outNode = node;
                    __result = true;
                    // Returning false skips the original method in both the found and the
                    // not-found case.
                    return false;
                }
            }
        }

        __result = false;
        return false;
    }
}
