/*
 * Stand-in for the game, not the game: defs, things and pawns on a map at cells, rooms with a role.
 * No pathfinding, fire or drawing: everything is reachable, closest by straight distance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;

namespace Verse;

public class Def
{
    public string defName;
    public string label;
}

public static class DefDatabase<T> where T : Def
{
    public static IEnumerable<T> AllDefs => PlayDataLoader.defs.OfType<T>();

    public static T GetNamedSilentFail(string defName) => AllDefs.FirstOrDefault(def => def.defName == defName);

    /// <summary>
    /// An unknown name throws KeyNotFoundException in this stub, whereas the game's GetNamed logs
    /// an error and returns null.
    /// </summary>
    public static T GetNamed(string defName) =>
        GetNamedSilentFail(defName) ?? throw new KeyNotFoundException($"No {typeof(T).Name} named {defName}");
}

public class ThingDef : Def
{
    public Type thingClass = typeof(Thing);
    public List<StatModifier> statBases = new();
    public List<ThingDefCountClass> costList = new();
    public List<ThingCategoryDef> thingCategories = new();
    public ApparelProperties apparel;
    public BuildingProperties building;
    public RecipeMakerProperties recipeMaker;
}

public class ApparelProperties
{
    public List<string> tags = new();
}

public class BuildingProperties
{
    public JoyKindDef joyKind;
}

/// <summary>Makes the thing a bill on each of these work tables, as for other crafted things.</summary>
public class RecipeMakerProperties
{
    public List<ThingDef> recipeUsers = new();
}

public class ThingDefCountClass
{
    public ThingDef thingDef;
    public int count;
}

public class ThingCategoryDef : Def { }

public class HediffDef : Def { }

public class WorkTypeDef : Def { }

public class JobDef : Def
{
    public Type driverClass;
}

public class WorkGiverDef : Def
{
    public Type giverClass;
    public WorkTypeDef workType;
    public int priorityInType;
    private WorkGiver_Scanner worker;

    public WorkGiver_Scanner Worker => worker ??= (WorkGiver_Scanner)Activator.CreateInstance(giverClass);
}

public class ThinkTreeDef : Def
{
    public ThinkNode thinkRoot;

    /// <summary>The stand-in's own lookup sees only the root and its direct sub-nodes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool TryGetThinkNodeWithSaveKey(int key, out ThinkNode outNode)
    {
        outNode = thinkRoot?.subNodes.Prepend(thinkRoot).FirstOrDefault(node => node.UniqueSaveKey == key);
        return outNode != null;
    }
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class StaticConstructorOnStartup : Attribute { }

public static class DefOfHelper
{
    /// <summary>The stand-in does not check what is read before the defs are bound.</summary>
    public static void EnsureInitializedInCtor(Type defOf) { }
}

public record struct IntVec3(int x, int y, int z)
{
    public float DistanceTo(IntVec3 other) => MathF.Sqrt((x - other.x) * (x - other.x) + (z - other.z) * (z - other.z));

    public override string ToString() => $"({x}, {y}, {z})";

    public bool AdjacentTo8WayOrInside(IntVec3 other) => Math.Abs(x - other.x) <= 1 && Math.Abs(z - other.z) <= 1;
}

public enum ThingPlaceMode { Direct, Near }

public enum PathEndMode { OnCell, Touch }

public enum Danger { None, Some, Deadly }

public enum TraverseMode { ByPawn }

public struct TraverseParms
{
    /// <summary>
    /// Every argument is ignored here and a default value is returned, while the game fills the
    /// parameters from them.
    /// </summary>
    public static TraverseParms For(Pawn pawn, Danger maxDanger, TraverseMode mode, bool canBashDoors, bool alwaysUseAvoidGrid, bool canBashFences, bool fenceBlocked) => default;
}

public struct ThingRequest
{
    public ThingDef singleDef;

    public static ThingRequest ForDef(ThingDef def) => new() { singleDef = def };
}

public class Thing
{
    public ThingDef def;
    /// <summary>The player's forbidden mark.</summary>
    public bool forbidden;

    public IntVec3 Position { get; set; }
    public Map Map { get; internal set; }
    public Faction Faction { get; set; }
    public bool Spawned => Map != null;

    public void DeSpawn()
    {
        Map.things.Remove(this);
        Map = null;
    }

    public bool Fogged() => Map?.fogged.Contains(Position) == true;

    public Room GetRoom() => Map?.rooms.FirstOrDefault(room => room.cells.Contains(Position));

    /// <summary>The stand-in has no fire and destroys nothing.</summary>
    public bool IsBurning() => false;

    public bool Destroyed => false;

    public float GetStatValue(StatDef stat) => stat.Worker.GetValue(this);
}

public class ThingWithComps : Thing { }

public class Building : ThingWithComps { }

public class Pawn : ThingWithComps
{
    public bool Dead;
    public bool InAggroMentalState;
    public Pawn_ApparelTracker apparel;
    public Pawn_EquipmentTracker equipment;
    public Pawn_InventoryTracker inventory = new();
    public Pawn_HealthTracker health = new();
    public Pawn_GuestTracker guest;
    public Pawn_WorkSettings workSettings = new();
    public Pawn_JobTracker jobs;
    public Pawn_MechanitorTracker mechanitor;
    public Pawn_TimetableTracker timetable;
    public Pawn_OutfitTracker outfits;
    public Pawn_DrugPolicyTracker drugs;
    public Pawn_FoodRestrictionTracker foodRestriction;

    public Pawn()
    {
        apparel = new Pawn_ApparelTracker(this);
        equipment = new Pawn_EquipmentTracker(this);
        guest = new Pawn_GuestTracker(this);
        jobs = new Pawn_JobTracker(this);
    }

    public bool IsPrisonerOfColony => guest.IsPrisoner && guest.HostFaction == Faction.OfPlayer;

    /// <summary>The bed at the pawn's cell.</summary>
    public Building_Bed CurrentBed() => Map?.things.OfType<Building_Bed>().FirstOrDefault(bed => bed.Position == Position);

    public bool CanReserve(Thing target) => !Map.reservations.TryGetValue(target, out Pawn claimant) || claimant == this;

    /// <summary>
    /// Only the one-claimant check counts in this stub: job, maxPawns, stackCount, layer and
    /// errorOnFailed are ignored, so a taken target simply gives false with no logged error. The
    /// game honours pawn counts, stack counts and layers, and logs an error when errorOnFailed is
    /// set.
    /// </summary>
    public bool Reserve(Thing target, Job job, int maxPawns, int stackCount, object layer, bool errorOnFailed)
    {
        if (CanReserve(target))
        {
            Map.reservations[target] = this;
            return true;
        }
        return false;
    }
}

public class Pawn_InventoryTracker
{
    public ThingOwner innerContainer = new();
}

public class ThingOwner : IEnumerable<Thing>
{
    private readonly List<Thing> things = new();

    public bool Any => things.Count > 0;

    public void TryAdd(Thing thing) => things.Add(thing);

    public bool TryDrop(Thing thing, IntVec3 dropLoc, Map map, ThingPlaceMode mode, out Thing lastResultingThing) =>
        GenPlace.TryDropFrom(things, thing, dropLoc, map, out lastResultingThing);

    public IEnumerator<Thing> GetEnumerator() => things.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

public class Pawn_HealthTracker
{
    public HediffSet hediffSet = new();

    public void AddHediff(Hediff hediff) => hediffSet.hediffs.Add(hediff);
}

public class HediffSet
{
    public List<Hediff> hediffs = new();

    public bool HasHediff(HediffDef def) => hediffs.Any(hediff => hediff.def == def);

    public Hediff GetFirstHediffOfDef(HediffDef def) => hediffs.FirstOrDefault(hediff => hediff.def == def);
}

public class Hediff
{
    public HediffDef def;
    public Pawn pawn;

    public float Severity { get; set; }
}

public static class HediffMaker
{
    public static Hediff MakeHediff(HediffDef def, Pawn pawn) => new() { def = def, pawn = pawn };
}

public class Map
{
    public int size = 30;
    public readonly List<Thing> things = new();
    public readonly List<Room> rooms = new();
    public readonly HashSet<IntVec3> fogged = new();
    public readonly Dictionary<IntVec3, StoragePriority> storageCells = new();
    public readonly Dictionary<Thing, Pawn> reservations = new();

    public MapPawns mapPawns => new(this);

    public IEnumerable<IntVec3> AllCells => Enumerable.Range(0, size * size).Select(i => new IntVec3(i % size, 0, i / size));

    /// <summary>Items are all things but pawns and buildings.</summary>
    public bool HasItemAt(IntVec3 cell) => things.Any(thing => thing.Position == cell && thing is not Pawn && thing is not Building);

    public void Tick()
    {
        foreach (Pawn pawn in mapPawns.AllPawnsSpawned)
        {
            pawn.jobs.JobTrackerTick();
        }
    }
}

public class MapPawns
{
    private readonly Map map;

    public MapPawns(Map map) => this.map = map;

    public List<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();

    public List<Pawn> PrisonersOfColony => AllPawnsSpawned.Where(pawn => pawn.IsPrisonerOfColony).ToList();
}

public class Room
{
    public RoomRoleDef Role;
    public HashSet<IntVec3> cells = new();
}

public static class Find
{
    public static Map CurrentMap { get; set; }
}

public static class UI
{
    /// <summary>
    /// These are fixed at 1920 by 1080 in this stub, whereas the game's values follow the window
    /// size and the interface scale.
    /// </summary>
    public static int screenWidth = 1920;
    public static int screenHeight = 1080;
}

public static class ThingMaker
{
    public static Thing MakeThing(ThingDef def)
    {
        var thing = (Thing)Activator.CreateInstance(def.thingClass);
        thing.def = def;
        return thing;
    }
}

public static class GenSpawn
{
    public static Thing Spawn(Thing thing, IntVec3 loc, Map map)
    {
        thing.Position = loc;
        thing.Map = map;
        map.things.Add(thing);
        return thing;
    }
}

public static class GenPlace
{
    /// <summary>Spawns the thing on the closest cell that holds no item: the center alone for
    /// Direct, up to 5 cells away for Near.</summary>
    public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
    {
        foreach (IntVec3 cell in map.AllCells.Where(cell => cell.DistanceTo(center) <= (mode == ThingPlaceMode.Near ? 5 : 0)).OrderBy(cell => cell.DistanceTo(center)))
        {
            if (!map.HasItemAt(cell))
            {
                GenSpawn.Spawn(thing, cell, map);
                return true;
            }
        }
        return false;
    }

    /// <summary>Takes a carried thing out of its holder onto the map near the cell.</summary>
    internal static bool TryDropFrom<T>(List<T> holder, T thing, IntVec3 cell, Map map, out T result) where T : Thing
    {
        result = holder.Contains(thing) && TryPlaceThing(thing, cell, map, ThingPlaceMode.Near) ? thing : null;
        holder.Remove(result);
        return result != null;
    }
}

public static class GenClosest
{
    public static Thing ClosestThingReachable(IntVec3 root, Map map, ThingRequest thingReq, PathEndMode peMode, TraverseParms traverseParams, float maxDistance, Predicate<Thing> validator) =>
        map.things.Where(thing => thing.def == thingReq.singleDef && thing.Position.DistanceTo(root) <= maxDistance && validator(thing))
            .MinBy(thing => thing.Position.DistanceTo(root));
}
