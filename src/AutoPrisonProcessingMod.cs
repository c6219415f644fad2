/*
 * The mod's entry point, created by the game. Reads the saved settings, shows them in the mod
 * settings window, and makes the warden job priority the processing work giver's priority.
 */
using UnityEngine;
using Verse;

namespace AutoPrisonProcessing;

public sealed class AutoPrisonProcessingMod : Mod
{
    public static AutoPrisonProcessingSettings Settings;

    public AutoPrisonProcessingMod(ModContentPack content) : base(content)
    {
        Settings = GetSettings<AutoPrisonProcessingSettings>();
        ApplyWardenJobPriority();
    }

    public override string SettingsCategory()
    {
        return "Auto Prison Processing";
    }

    public override void DoSettingsWindowContents(Rect inRect)
    {
        var listing = new Listing_Standard();
        listing.Begin(inRect);
        listing.Label($"Escape reduction: {Settings.escapeReduction:P0}");
        Settings.escapeReduction = listing.Slider(Settings.escapeReduction, 0f, 1f);
        listing.Label($"Shackle slowdown: {Settings.shackleSlowdown:P0}");
        Settings.shackleSlowdown = listing.Slider(Settings.shackleSlowdown, 0f, 1f);
        listing.Label($"Warden job priority: {Settings.wardenJobPriority:F0}");
        Settings.wardenJobPriority = listing.Slider(Settings.wardenJobPriority, 0f, 100f);
        listing.End();
    }

    public override void WriteSettings()
    {
        base.WriteSettings();
        ApplyWardenJobPriority();
    }

    /// <summary>
    /// The work giver's def is null until the defs are bound.
    /// </summary>
    private static void ApplyWardenJobPriority()
    {
        if (APP_DefOf.APP_ProcessPrisoners != null)
        {
            APP_DefOf.APP_ProcessPrisoners.priorityInType = (int)Settings.wardenJobPriority;
        }
    }
}
