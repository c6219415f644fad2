/*
 * Jobs J1 to J6 and J14, and the prison labor parts doing nothing without the add-on. The game
 * stand-in is started once in this process as the example starts it, with a test mod folder that
 * holds a jumpsuit.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AutoPrisonProcessing;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

/// <summary>
/// Each test builds its own Colony, but the loaded mods, the settings and the patches live in
/// static state shared by every test in this process. A test that changes them must put them back.
/// </summary>
public class CoreTests
{
    private static readonly string JumpsuitMod = Path.Combine(Colony.Root, "tests", "Core", "Jumpsuit");
    private static readonly List<Mod> Mods;

    static CoreTests()
    {
        Mods = Colony.Start(false, JumpsuitMod);
    }

    /// <summary>
    /// Runs the colony and returns the same colony, so a test can build it, run it and read a pawn
    /// in one expression.
    /// </summary>
    private static Colony Processed(Colony colony)
    {
        colony.Run();
        return colony;
    }

    /// <summary>
    /// The prison-break mean time between breaks, in days. J5 expects 60 for an unprocessed
    /// prisoner.
    /// </summary>
    private static float Mtb(Pawn pawn) => PrisonBreakUtility.InitiatePrisonBreakMtbDays(pawn);

    private static float Speed(Pawn pawn) => pawn.GetStatValue(StatDefOf.MoveSpeed);

    /// <summary>
    /// Gives the defNames in the order the tracker lists the worn apparel, and the expected arrays
    /// below depend on that order.
    /// </summary>
    private static string[] Worn(Pawn pawn) => pawn.apparel.WornApparel.Select(apparel => apparel.def.defName).ToArray();

    [Fact]
    public void J1_ModLoadsItsSettingsPatchesAndDefs()
    {
        Assert.Single(Mods.OfType<AutoPrisonProcessingMod>());
        Assert.NotNull(AutoPrisonProcessingMod.Settings);
        // Every static field of APP_DefOf must be bound to a loaded def.
        Assert.All(typeof(APP_DefOf).GetFields(), field => Assert.NotNull(field.GetValue(null)));
        // Exactly these six methods, sorted by name, carry patches, so a patch that is added or
        // lost fails this check.
        Assert.Equal(
            new[] { "GetValueUnfinalized", "InitiatePrisonBreakMtbDays", "IsForbidden", "PawnAllowedToStartAnew", "SetGuestStatus", "TryGetThinkNodeWithSaveKey" },
            Harmony.GetAllPatchedMethods().Select(method => method.Name).Order());
    }

    [Fact]
    public void J2_SettingsWindowValuesAreWrittenReadBackAndUsed()
    {
        Mod mod = Mods.OfType<AutoPrisonProcessingMod>().Single();
        Pawn prisoner = Processed(new Colony()).prisoner;
        try
        {
            // The three inputs feed the window's three sliders in drawing order: escape reduction,
            // shackle slowdown and warden job priority, as the tuple below reads them back.
            Listing_Standard.UserInput[0] = 0.6f;
            Listing_Standard.UserInput[1] = 0.99f;
            Listing_Standard.UserInput[2] = 90f;
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 900f, 700f));
            Assert.Equal(3, Listing_Standard.Drawn.Count);
            mod.WriteSettings();
            // Starting again loads the settings that WriteSettings stored, so the checks below
            // test the values as read back.
            Colony.Start(false, JumpsuitMod);

            AutoPrisonProcessingSettings settings = AutoPrisonProcessingMod.Settings;
            Assert.Equal((0.6f, 0.99f, 90f), (settings.escapeReduction, settings.shackleSlowdown, settings.wardenJobPriority));
            Assert.Equal(90, APP_DefOf.APP_ProcessPrisoners.priorityInType);
            // The expected value is 60 days divided by 0.4, one minus the 0.6 reduction entered
            // above, which gives 150 days. J5 shows the default giving 60 / 0.55.
            Assert.Equal(60f / 0.4f, Mtb(prisoner), 3);
            // A slowdown of 0.99 stops at the floor of 5% speed.
            Assert.Equal(4.6f * 0.05f, Speed(prisoner), 3);
        }
        finally
        {
            // Restores the inputs and default settings for the other tests that share this
            // process.
            Listing_Standard.UserInput.Clear();
            AutoPrisonProcessingMod.Settings = new AutoPrisonProcessingSettings();
        }
    }

    [Fact]
    public void J3_WardenTakesTheJobAndProcessesThePrisoner()
    {
        var colony = new Colony();
        // One tick is enough for the warden to take the processing job.
        colony.map.Tick();
        Assert.Equal(APP_DefOf.APP_ProcessPrisoner, colony.warden.jobs.curJob.def);
        // Run is expected to report between 180 and 200 for the whole job.
        Assert.InRange(colony.Run(), 180, 200);

        Pawn prisoner = colony.prisoner;
        // Underwear stays on, and the robe pair, handcuffs and shackles are added in that order.
        // Four of the five worn pieces must be locked.
        Assert.Equal(new[] { "Apparel_Underwear", "APP_PrisonRobeTop", "APP_PrisonRobeBottom", "APP_Handcuffs", "APP_LegShackles" }, Worn(prisoner));
        Assert.Equal(4, prisoner.apparel.LockedApparel.Count);
        Assert.Null(prisoner.equipment.Primary);
        Assert.False(prisoner.inventory.innerContainer.Any);
        // Every confiscated item must end on a storage cell.
        Assert.All(colony.confiscatable, thing => Assert.Contains(thing.Position, colony.map.storageCells.Keys));
        // Once the prisoner is processed, the work giver offers no further job for them.
        Assert.Null(new WorkGiver_ProcessPrisoner().JobOnThing(colony.warden, prisoner));
    }

    [Fact]
    public void J3_PrisonerOutsidePrisonOrLeavingMidJobIsNotProcessed()
    {
        var outside = new Colony();
        // The cell (8, 0, 8) lies outside the prison, so the warden gets no job at the first tick.
        outside.prisoner.Position = new IntVec3(8, 0, 8);
        outside.map.Tick();
        Assert.Null(outside.warden.jobs.curJob);

        var leaving = new Colony();
        // Fifty ticks put the warden partway through the job before the prisoner is moved out. The
        // job must then end as incompletable, and the weapon stays equipped.
        for (int tick = 0; tick < 50; tick++)
        {
            leaving.map.Tick();
        }
        leaving.prisoner.Position = new IntVec3(8, 0, 8);
        leaving.Run();
        Assert.Equal(JobCondition.Incompletable, leaving.warden.jobs.lastJobCondition);
        Assert.NotNull(leaving.prisoner.equipment.Primary);
    }

    [Fact]
    public void J3_LoneRobePartIsWornAndNothingNewToWearIsNotFlaggedAgain()
    {
        var colony = new Colony();
        // Despawns all the gear but the first item, which the check below shows is the robe top,
        // so that part is worn alone.
        colony.gear.Skip(1).ToList().ForEach(thing => thing.DeSpawn());
        Pawn prisoner = Processed(colony).prisoner;
        Assert.Equal(new[] { "Apparel_Underwear", "APP_PrisonRobeTop" }, Worn(prisoner));
        // A second robe top offers nothing that is not already worn, so the prisoner must not be
        // flagged for processing again.
        colony.Spawn("APP_PrisonRobeTop", 14, 2);
        Assert.False(PrisonerProcessingUtility.NeedsProcessing(prisoner, colony.warden));
    }

    [Fact]
    public void J3_JumpsuitIsPreferredAndTheEscapeMultiplierIsCapped()
    {
        var colony = new Colony();
        // With a jumpsuit on the map, it is worn in place of the robe pair, while handcuffs and
        // shackles are still added.
        colony.Spawn("OCARINA_PrisonerJumpsuit_Orange", 14, 2);
        Pawn prisoner = Processed(colony).prisoner;
        Assert.Equal(new[] { "Apparel_Underwear", "OCARINA_PrisonerJumpsuit_Orange", "APP_Handcuffs", "APP_LegShackles" }, Worn(prisoner));
        // Gear worth 0.9 counts as 1.5 full sets: 1 - 0.45 * 1.5.
        Assert.Equal(0.325f, PrisonerProcessingUtility.EscapeChanceMultiplier(prisoner), 3);
    }

    [Fact]
    public void J4_PrisonGearIsMadeAtAWorkTableAndAFullSetSuppresses055()
    {
        ThingDef[] gear = { APP_DefOf.APP_PrisonRobeTop, APP_DefOf.APP_PrisonRobeBottom, APP_DefOf.APP_Handcuffs, APP_DefOf.APP_LegShackles };
        // Each gear def has exactly one recipe user, a work table, and a cost list that is not
        // empty.
        Assert.All(gear, def => Assert.Equal(typeof(Building_WorkTable), Assert.Single(def.recipeMaker.recipeUsers).thingClass));
        Assert.All(gear, def => Assert.NotEmpty(def.costList));
        // The suppression stats of the four pieces sum to 0.55, the full set whose effect J5
        // checks on the MTB.
        Assert.Equal(0.55f, gear.Sum(def => ThingMaker.MakeThing(def).GetStatValue(APP_DefOf.APP_PrisonSuppression)), 3);
    }

    [Fact]
    public void J5_SuppressingGearLengthensThePrisonBreakMtb()
    {
        var colony = new Colony();
        Assert.Equal(60f, Mtb(colony.prisoner));
        Assert.Equal(60f / 0.55f, Mtb(Processed(colony).prisoner), 3);
    }

    [Fact]
    public void J6_LegShacklesSlowOnlyTheirWearer()
    {
        Colony colony = Processed(new Colony());
        // Shackles leave the prisoner 60% of the 4.6 base speed, and the warden keeps the full
        // 4.6.
        Assert.Equal(4.6f * 0.6f, Speed(colony.prisoner), 3);
        Assert.Equal(4.6f, Speed(colony.warden), 3);
    }

    [Fact]
    public void J14_AThrowWhileCheckingAMechBillMeansNotAllowed()
    {
        var pawn = (Pawn)Colony.Make("Human");
        // A pawn with no mechanitor tracker must get false rather than an escaping exception. With
        // a tracker, the answer is true.
        Assert.False(new Bill_Mech().PawnAllowedToStartAnew(pawn));
        pawn.mechanitor = new Pawn_MechanitorTracker();
        Assert.True(new Bill_Mech().PawnAllowedToStartAnew(pawn));
    }

    [Fact]
    public void PrisonLaborPartsDoNothingWithoutTheAddOn()
    {
        Colony colony = Processed(new Colony());
        Pawn prisoner = colony.prisoner;
        // Without the add-on, the prisoner gets no hediff, no work and no timetable.
        Assert.Empty(prisoner.health.hediffSet.hediffs);
        Assert.False(prisoner.workSettings.EverWork);
        Assert.Null(prisoner.timetable);
        // Key 7 sits two levels below the root, beyond the stub's own lookup, so the search misses
        // it here. J12 expects it to be found with the add-on loaded.
        var tree = new ThinkTreeDef { thinkRoot = new ThinkNode { subNodes = { new ThinkNode { subNodes = { new ThinkNode { uniqueSaveKey = 7 } } } } } };
        Assert.False(tree.TryGetThinkNodeWithSaveKey(7, out _));
        Thing bench = colony.Spawn("HandTailoringBench", 1, 1);
        bench.forbidden = true;
        // A forbidden bench stays forbidden to the prisoner when the add-on is absent, unlike in
        // J13.
        Assert.True(bench.IsForbidden(prisoner));
    }
}
