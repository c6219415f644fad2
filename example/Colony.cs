/*
 * The game's part, for the example and the tests: starts the game stand-in with its core, this
 * repository and, if asked, the prison labor stand-in; builds a prisoner in a prison bed, a warden
 * and prison gear in a stockpile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;

/// <summary>
/// Builds one fixed scene on the current map: a 5x5 prison cell with a prisoner bed and an armed,
/// clothed prisoner carrying silver; a player warden outside it with every work type on; and a 5x2
/// stockpile holding the four prison gear items. Start must load the defs before the constructor
/// looks any up. Run then ticks the map until the warden is idle.
/// </summary>
public sealed class Colony
{
    /// <summary>
    /// FindRoot walks up from the output folder to the first folder that holds About/About.xml,
    /// which is the mod's root.
    /// </summary>
    public static readonly string Root = FindRoot(AppContext.BaseDirectory);

    public readonly Map map = new();
    public readonly Room cell = new() { Role = RoomRoleDefOf.PrisonCell };
    public readonly Pawn warden;
    public readonly Pawn prisoner;
    public readonly List<Thing> confiscatable = new();
    public readonly List<Thing> gear = new();

    static Colony()
    {
        // A static constructor runs before Start, so the mod's settings are read from and written
        // to a fresh folder in each process, not to the default Config folder.
        GenFilePaths.ConfigFolderPath = Directory.CreateTempSubdirectory("autoprisonprocessing-config").FullName;
    }

    public Colony()
    {
        Find.CurrentMap = map;
        map.rooms.Add(cell);
        // The cell covers x and z from 1 to 5, 25 cells, so the bed and the prisoner at (3,3) lie
        // inside it.
        cell.cells.UnionWith(map.AllCells.Where(c => c.x >= 1 && c.x <= 5 && c.z >= 1 && c.z <= 5));
        ((Building_Bed)Spawn("Bed", 3, 3)).ForPrisoners = true;
        prisoner = (Pawn)Spawn("Human", 3, 3);
        prisoner.guest.SetGuestStatus(Faction.OfPlayer, GuestStatus.Prisoner);
        // The order sets the indexes used below: 0 revolver, 1 collar shirt, 2 silver. The
        // underwear is worn but never listed.
        confiscatable.AddRange(new[] { "Gun_Revolver", "Apparel_CollarShirt", "Silver" }.Select(Make));
        prisoner.equipment.AllEquipmentListForReading.Add((ThingWithComps)confiscatable[0]);
        prisoner.apparel.Wear((Apparel)Make("Apparel_Underwear"));
        prisoner.apparel.Wear((Apparel)confiscatable[1]);
        prisoner.inventory.innerContainer.TryAdd(confiscatable[2]);

        warden = (Pawn)Spawn("Human", 12, 12);
        warden.Faction = Faction.OfPlayer;
        warden.workSettings.EnableAndInitialize();

        foreach (IntVec3 c in map.AllCells.Where(c => c.x >= 10 && c.x <= 14 && c.z >= 1 && c.z <= 2))
        {
            // The stockpile is x 10 to 14 by z 1 to 2, 10 cells at normal priority.
            map.storageCells[c] = StoragePriority.Normal;
        }
        string[] gearDefs = { "APP_PrisonRobeTop", "APP_PrisonRobeBottom", "APP_Handcuffs", "APP_LegShackles" };
        // The index i spreads the gear along z = 1, from (10,1) to (13,1).
        gear.AddRange(gearDefs.Select((defName, i) => Spawn(defName, 10 + i, 1)));
    }

    public static List<Mod> Start(bool withPrisonLabor, params string[] moreModFolders)
    {
        var folders = new List<string> { Path.Combine(Root, "stubs", "Game", "Core"), Root };
        if (withPrisonLabor)
        {
            folders.Add(Path.Combine(Root, "stubs", "PrisonLabor"));
        }
        return PlayDataLoader.LoadAllPlayData(folders.Concat(moreModFolders).ToArray());
    }

    public static Thing Make(string defName) => ThingMaker.MakeThing(DefDatabase<ThingDef>.GetNamed(defName));

    public Thing Spawn(string defName, int x, int z) => GenSpawn.Spawn(Make(defName), new IntVec3(x, 0, z), map);

    /// <summary>Ticks the map until the warden has no more work; returns the ticks taken.</summary>
    public int Run()
    {
        // The do-while always ticks at least once. It stops at the first tick that leaves the
        // warden with no job, or at 5000 ticks. A warden who finds no work returns 1.
        int ticks = 0;
        do
        {
            map.Tick();
            ticks++;
        }
        while (warden.jobs.curJob != null && ticks < 5000);
        return ticks;
    }

    /// <summary>
    /// Trimming the trailing separator makes GetDirectoryName step to the parent folder, not give
    /// back the same one.
    /// </summary>
    private static string FindRoot(string folder) =>
        File.Exists(Path.Combine(folder, "About", "About.xml")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/', '\\')));
}
