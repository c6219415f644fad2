/*
 * The example: plays the game's part. Starts the game stand-in with this mod (and the prison labor
 * stand-in with --pl), builds a small colony, ticks it until the warden has no more work, and
 * prints what changed.
 */
using System;
using System.Linq;
using AutoPrisonProcessing;
using PrisonLabor.Core.Components;
using PrisonLabor.Core.MainButton_Window;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

// Loads the game once, with prison labor only if "--pl" is among the arguments, and reports before
// and after the warden's work. It then drags the settings, writes them and starts again with the
// same flag. A different flag would throw. The second start creates new mod objects, whose
// constructors read the written file into the static AutoPrisonProcessingMod.Settings.
bool withPrisonLabor = args.Contains("--pl");
// Single throws unless exactly one AutoPrisonProcessingMod was created from the loaded assemblies.
var mod = Colony.Start(withPrisonLabor).OfType<AutoPrisonProcessingMod>().Single();
Console.WriteLine($"Loaded {mod.Content.PackageId}; prison labor loaded: {ModsConfig.IsActive("avius.prisonlabor")}");
var colony = new Colony();
Console.WriteLine($"Before: {Describe(colony.prisoner)}");
Console.WriteLine($"After the warden's work ({colony.Run()} ticks): {Describe(colony.prisoner)}");
foreach (Thing thing in colony.confiscatable)
{
    // A position counts as in the stockpile only if it is one of the storage cells that Colony set
    // up.
    Console.WriteLine($"  {thing.def.label} went to {thing.Position}, {(colony.map.storageCells.ContainsKey(thing.Position) ? "in" : "outside")} the stockpile");
}

// The user drags the three sliders; the game writes the settings, and its next start reads them.
Listing_Standard.UserInput[0] = 0.6f;
// The indexes follow the order of the Slider calls in the settings window: 0 escape reduction, 1
// shackle slowdown, 2 warden job priority. 90 lies inside 0 to 100, so it is not clamped.
Listing_Standard.UserInput[1] = 0.7f;
Listing_Standard.UserInput[2] = 90f;
// Each label is drawn before its slider is read, so Drawn shows the values from before the drag.
mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 700f));
// Besides saving, this sets the work giver's priorityInType to (int)90 = 90.
mod.WriteSettings();
Console.WriteLine($"Settings \"{mod.SettingsCategory()}\": {string.Join("; ", Listing_Standard.Drawn)}; dragged to 60%, 70%, 90");
// The list returned here is dropped. The new mod reads the file and replaces Settings, so
// mod.Settings-style reads through the old object would go through the static field anyway.
Colony.Start(withPrisonLabor);
// After the restart these read back as 0.6, 0.7 and 90.
AutoPrisonProcessingSettings settings = AutoPrisonProcessingMod.Settings;
Console.WriteLine($"Next start read {settings.escapeReduction}, {settings.shackleSlowdown}, {settings.wardenJobPriority}; " +
    $"work giver priority {APP_DefOf.APP_ProcessPrisoners.priorityInType}");
// The same colony and prisoner are described again, now under the settings read back.
Console.WriteLine($"Now: {Describe(colony.prisoner)}");
if (withPrisonLabor)
{
    ShowPrisonLabor(colony);
}

// A pawn with no equipment shows "none". Carries counts the inventory's items, not their stack
// sizes.
static string Describe(Pawn pawn) =>
    $"weapon {pawn.equipment.Primary?.def.label ?? "none"}; wears {string.Join(", ", pawn.apparel.WornApparel.Select(a => a.def.label))}; " +
    $"carries {pawn.inventory.innerContainer.Count()}; prison-break MTB {PrisonBreakUtility.InitiatePrisonBreakMtbDays(pawn):F1} days; " +
    $"move speed {pawn.GetStatValue(StatDefOf.MoveSpeed):F2}";

static void ShowPrisonLabor(Colony colony)
{
    // Single throws unless the processed prisoner has exactly one hediff.
    Hediff chains = colony.prisoner.health.hediffSet.hediffs.Single();
    Console.WriteLine($"PL: the processed prisoner has {chains.def.label} at severity {chains.Severity}");
    var work = DefDatabase<PrisonerInteractionModeDef>.GetNamed("PrisonLabor_workOption");
    var captive = (Pawn)colony.Spawn("Human", 2, 2);
    captive.guest.SetGuestStatus(Faction.OfPlayer, GuestStatus.Prisoner);
    Console.WriteLine($"PL: a new prisoner has the work option: {captive.guest.IsInteractionEnabled(work)}, work: {captive.workSettings.EverWork}, " +
        $"timetable, outfit, drug and food trackers: {captive.timetable != null && captive.outfits != null && captive.drugs != null && captive.foodRestriction != null}");
    // Turning work off for this captive only is what makes the tab's count fall short of the
    // number of prisoners by one.
    captive.guest.ToggleNonExclusiveInteraction(work, false);
    Console.WriteLine($"PL: the tab lists {new CustomTabWindow().Pawns.Count()} of {colony.map.mapPawns.PrisonersOfColony.Count} prisoners, one with work off");
    Console.WriteLine($"PL: the window is {new PrisonerButtonWindow().RequestedTabSize} on a {UI.screenWidth}x{UI.screenHeight} screen");
    var comp = new PrisonerComp();
    comp.PostDraw();
    Console.WriteLine($"PL: the prisoner component drew {comp.timesDrawn} time(s)");
    // The key 7 sits two levels under the root, and no node has key 8, so the two lookups should
    // give true and false.
    var tree = new ThinkTreeDef { thinkRoot = new ThinkNode { subNodes = { new ThinkNode { subNodes = { new ThinkNode { uniqueSaveKey = 7 } } } } } };
    Console.WriteLine($"PL: think node 7, two levels down, found: {tree.TryGetThinkNodeWithSaveKey(7, out _)}; node 8 found: {tree.TryGetThinkNodeWithSaveKey(8, out _)}");
    // (1,1) lies inside the prison cell, x and z 1 to 5.
    Thing bench = colony.Spawn("HandTailoringBench", 1, 1);
    bench.forbidden = true;
    Console.WriteLine($"PL: a forbidden bench in the cell is forbidden to the prisoner: {bench.IsForbidden(colony.prisoner)}; to the warden: {bench.IsForbidden(colony.warden)}");
}
