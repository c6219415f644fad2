/*
 * Jobs J7 to J13, with the prison labor stand-in loaded: the game stand-in is started once in this
 * process as the example starts it with --pl.
 */
using System.Linq;
using AutoPrisonProcessing;
using PrisonLabor.Core.Components;
using PrisonLabor.Core.MainButton_Window;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

public class PrisonLaborTests
{
    static PrisonLaborTests()
    {
        Colony.Start(true);
    }

    /// <summary>
    /// The add-on's work interaction. GetNamed throws here if the add-on's defs did not load.
    /// </summary>
    private static PrisonerInteractionModeDef WorkOption => DefDatabase<PrisonerInteractionModeDef>.GetNamed("PrisonLabor_workOption");

    [Fact]
    public void J7_ProcessingChainsThePrisonerAndTheChainsAddToTheEscapeMultiplier()
    {
        var colony = new Colony();
        colony.Run();
        // Processing adds exactly one hediff: the add-on's chains at severity 0.95.
        Hediff chains = Assert.Single(colony.prisoner.health.hediffSet.hediffs);
        Assert.Equal(("PrisonLabor_PrisonerChains", 0.95f), (chains.def.defName, chains.Severity));
        // Worked out, 0.45 * 0.75 / 0.55 is about 0.614, so the multiplier is expected near 0.386.
        // That is below the 0.55 the gear gives alone.
        Assert.Equal(1f - 0.45f * 0.75f / 0.55f, PrisonerProcessingUtility.EscapeChanceMultiplier(colony.prisoner), 3);
    }

    [Fact]
    public void J8_APawnMadeAColonyPrisonerIsSetUpForLabor()
    {
        Pawn prisoner = new Colony().prisoner;
        Assert.True(prisoner.guest.IsInteractionEnabled(WorkOption));
        Assert.True(prisoner.workSettings.EverWork);
        // The labor setup gives the prisoner work, a timetable, and outfit, drug and food
        // policies.
        Assert.All(new object[] { prisoner.timetable, prisoner.outfits, prisoner.drugs, prisoner.foodRestriction }, Assert.NotNull);
    }

    [Fact]
    public void J9_TabListsEveryLivingColonyPrisonerOfTheCurrentMap()
    {
        var colony = new Colony();
        var idle = (Pawn)colony.Spawn("Human", 2, 2);
        var dead = (Pawn)colony.Spawn("Human", 4, 4);
        idle.guest.SetGuestStatus(Faction.OfPlayer, GuestStatus.Prisoner);
        dead.guest.SetGuestStatus(Faction.OfPlayer, GuestStatus.Prisoner);
        // Work is switched off for idle, and dead is marked dead. The stub's own list would drop
        // idle and keep dead, so the expected list shows the patched getter doing the opposite and
        // switching idle's work back on.
        idle.guest.ToggleNonExclusiveInteraction(WorkOption, false);
        dead.Dead = true;
        Assert.Equal(new[] { colony.prisoner, idle }, new CustomTabWindow().Pawns);
        Assert.True(idle.guest.IsInteractionEnabled(WorkOption));
    }

    [Fact]
    public void J10_PrisonerWindowNearlyFillsTheScreen()
    {
        Vector2 size = new PrisonerButtonWindow().RequestedTabSize;
        // The stub asks for 1010 by 640. Against the 1920 by 1080 screen, the patched size must
        // reach at least 1888 by 950.
        Assert.True(size.x >= UI.screenWidth - 32 && size.y >= UI.screenHeight - 130);
    }

    [Fact]
    public void J11_PrisonerCompDrawsNothing()
    {
        var comp = new PrisonerComp();
        comp.PostDraw();
        // The stub's PostDraw counts each call, so a count of zero means the patched call skipped
        // its body.
        Assert.Equal(0, comp.timesDrawn);
    }

    [Fact]
    public void J12_ThinkNodeIsFoundAnywhereInTheTreeOrReportedMissing()
    {
        var deep = new ThinkNode { uniqueSaveKey = 7 };
        var tree = new ThinkTreeDef { thinkRoot = new ThinkNode { subNodes = { new ThinkNode { subNodes = { deep } } } } };
        // deep is a grandchild of the root, beyond the stub's lookup of the root and its children,
        // so finding it relies on the patch. A key that is absent must give false and a null node.
        Assert.True(tree.TryGetThinkNodeWithSaveKey(7, out ThinkNode found));
        Assert.Same(deep, found);
        Assert.False(tree.TryGetThinkNodeWithSaveKey(8, out found));
        Assert.Null(found);
    }

    [Fact]
    public void J13_PrisonerMayUseForbiddenTablesRecreationAndBooksInTheirOwnPrisonRoomOnly()
    {
        var colony = new Colony();
        colony.map.rooms.Add(new Room { Role = RoomRoleDefOf.PrisonCell, cells = { new IntVec3(8, 0, 5) } });
        // The bench, chess table, book and silver stand at x 1 to 4 on row 5, and a second book
        // sits at (8, 5) in the prison cell added above.
        Thing[] things = new[] { "HandTailoringBench", "ChessTable", "Book", "Silver" }
            .Select((defName, x) => colony.Spawn(defName, x + 1, 5)).Append(colony.Spawn("Book", 8, 5)).ToArray();
        things.ToList().ForEach(thing => thing.forbidden = true);

        // The table, the recreation and the first book are freed for the prisoner. The silver, and
        // the book in the other prison cell, stay forbidden.
        Assert.Equal(new[] { false, false, false, true, true }, things.Select(thing => thing.IsForbidden(colony.prisoner)));
        Assert.True(things[0].IsForbidden(colony.warden));
        // Clearing the role of the colony's cell makes the bench forbidden again, so the
        // permission depends on that room being a prison cell.
        colony.cell.Role = null;
        Assert.True(things[0].IsForbidden(colony.prisoner));
    }
}
