/*
 * Holds static references to the job, stat and item defs that the game fills by field name once
 * defs load. The rest of the code reads them through this class.
 */
using RimWorld;
using Verse;

namespace AutoPrisonProcessing;

[DefOf]
public static class APP_DefOf
{
    public static JobDef APP_ProcessPrisoner;
    public static WorkGiverDef APP_ProcessPrisoners;
    public static StatDef APP_PrisonSuppression;
    public static ThingDef APP_PrisonRobeTop;
    public static ThingDef APP_PrisonRobeBottom;
    public static ThingDef APP_Handcuffs;
    public static ThingDef APP_LegShackles;

    static APP_DefOf()
    {
        // Lets the game report access to these fields that happens before the defs have been
        // bound.
        DefOfHelper.EnsureInitializedInCtor(typeof(APP_DefOf));
    }
}
