/*
 * Stores the player's settings for escape reduction, shackle slowdown and warden job priority, and
 * saves and loads them.
 */
using Verse;

namespace AutoPrisonProcessing;

public sealed class AutoPrisonProcessingSettings : ModSettings
{
    public float escapeReduction = 0.45f;
    public float shackleSlowdown = 0.40f;
    public float wardenJobPriority = 75f;

    public override void ExposeData()
    {
        // The defaults here match the field values and are used when a saved key is missing.
        Scribe_Values.Look(ref escapeReduction, "escapeReduction", 0.45f);
        Scribe_Values.Look(ref shackleSlowdown, "shackleSlowdown", 0.40f);
        Scribe_Values.Look(ref wardenJobPriority, "wardenJobPriority", 75f);
    }
}
