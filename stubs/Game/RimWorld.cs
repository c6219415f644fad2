/*
 * Stand-in for the game, not the game: stats, apparel, beds, pawn trackers, storage and work givers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Verse;
using Verse.AI;

namespace RimWorld;

/// <summary>
/// Reduces the game's stats, trackers, storage search and forbidding to plain lists, sets and flags
/// that the example and tests set directly.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class DefOf : Attribute { }

public class RoomRoleDef : Def { }

public class JoyKindDef : Def { }

public class PrisonerInteractionModeDef : Def { }

public class StatDef : Def
{
    public float defaultBaseValue = 1f;
    private StatWorker worker;

    public StatWorker Worker => worker ??= new StatWorker(this);
}

public class StatModifier
{
    public StatDef stat;
    public float value;
}

public struct StatRequest
{
    public Thing Thing;

    public bool HasThing => Thing != null;

    public static StatRequest For(Thing thing) => new() { Thing = thing };
}

/// <summary>A stat's value is the thing def's statBases entry, else the stat's default.</summary>
public class StatWorker
{
    private readonly StatDef stat;

    public StatWorker(StatDef stat) => this.stat = stat;

    /// <summary>
    /// The game's value also includes stat parts and offsets from gear, hediffs and more. Here it
    /// is only the def's statBases entry or the stat's default.
    /// </summary>
    public float GetValue(Thing thing) => GetValueUnfinalized(StatRequest.For(thing));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual float GetValueUnfinalized(StatRequest req, bool applyPostProcess = true) =>
        req.Thing?.def.statBases.FirstOrDefault(modifier => modifier.stat == stat)?.value ?? stat.defaultBaseValue;
}

[DefOf]
public static class StatDefOf
{
    public static StatDef MoveSpeed;
}

[DefOf]
public static class RoomRoleDefOf
{
    public static RoomRoleDef PrisonCell;
    public static RoomRoleDef PrisonBarracks;
}

public class Faction
{
    public static readonly Faction OfPlayer = new();
}

public class Apparel : ThingWithComps { }

public class Building_Bed : Building
{
    public bool ForPrisoners;
}

public class Building_WorkTable : Building { }

public class Pawn_ApparelTracker
{
    public Pawn pawn;
    public readonly List<Apparel> LockedApparel = new();

    public Pawn_ApparelTracker(Pawn pawn) => this.pawn = pawn;

    public List<Apparel> WornApparel { get; } = new();

    /// <summary>The stand-in has no layers, so nothing is replaced.</summary>
    public void Wear(Apparel newApparel, bool dropReplacedApparel = true, bool locked = false)
    {
        WornApparel.Add(newApparel);
        if (locked)
        {
            LockedApparel.Add(newApparel);
        }
    }

    public bool TryDrop(Apparel ap, out Apparel resultingAp, IntVec3 pos, bool forbid = true)
    {
        LockedApparel.Remove(ap);
        return GenPlace.TryDropFrom(WornApparel, ap, pos, pawn.Map, out resultingAp);
    }
}

public class Pawn_EquipmentTracker
{
    public Pawn pawn;

    public Pawn_EquipmentTracker(Pawn pawn) => this.pawn = pawn;

    public List<ThingWithComps> AllEquipmentListForReading { get; } = new();

    public ThingWithComps Primary => AllEquipmentListForReading.FirstOrDefault();

    public bool TryDropEquipment(ThingWithComps eq, out ThingWithComps resultingEq, IntVec3 pos, bool forbid = true) =>
        GenPlace.TryDropFrom(AllEquipmentListForReading, eq, pos, pawn.Map, out resultingEq);
}

public enum GuestStatus { Guest, Prisoner }

public class Pawn_GuestTracker
{
    private readonly Pawn pawn;
    private readonly HashSet<PrisonerInteractionModeDef> interactions = new();

    public Pawn_GuestTracker(Pawn pawn) => this.pawn = pawn;

    public Faction HostFaction { get; private set; }
    public GuestStatus GuestStatus { get; private set; }
    public bool IsPrisoner => HostFaction != null && GuestStatus == GuestStatus.Prisoner;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetGuestStatus(Faction newHost, GuestStatus guestStatus = GuestStatus.Guest)
    {
        HostFaction = newHost;
        GuestStatus = guestStatus;
    }

    public bool IsInteractionEnabled(PrisonerInteractionModeDef mode) => interactions.Contains(mode);

    public void ToggleNonExclusiveInteraction(PrisonerInteractionModeDef mode, bool enabled)
    {
        if (enabled)
        {
            interactions.Add(mode);
        }
        else
        {
            interactions.Remove(mode);
        }
    }
}

public class Pawn_WorkSettings
{
    private readonly HashSet<WorkTypeDef> active = new();

    public bool EverWork { get; private set; }

    /// <summary>Turns on every work type.</summary>
    public void EnableAndInitialize()
    {
        EverWork = true;
        active.UnionWith(DefDatabase<WorkTypeDef>.AllDefs);
    }

    public bool WorkIsActive(WorkTypeDef workType) => active.Contains(workType);
}

public class Pawn_MechanitorTracker
{
    public bool CanControlMechs = true;
}

public class Pawn_TimetableTracker(Pawn pawn)
{
    public Pawn pawn = pawn;
}

public class Pawn_OutfitTracker(Pawn pawn)
{
    public Pawn pawn = pawn;
}

public class Pawn_DrugPolicyTracker(Pawn pawn)
{
    public Pawn pawn = pawn;
}

public class Pawn_FoodRestrictionTracker(Pawn pawn)
{
    public Pawn pawn = pawn;
}

public static class ForbidUtility
{
    /// <summary>
    /// The pawn is ignored here, so the thing's flag alone decides for every pawn. The game's check
    /// also depends on the pawn, such as its faction.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsForbidden(this Thing t, Pawn pawn) => t.forbidden;
}

public enum StoragePriority { Unstored, Low, Normal, Preferred, Important, Critical }

public static class StoreUtility
{
    /// <summary>An empty storage cell of higher priority, the best and then the closest.</summary>
    public static bool TryFindBestBetterStoreCellFor(Thing t, Pawn carrier, Map map, StoragePriority currentPriority, Faction faction, out IntVec3 foundCell, bool needAccurateResult = true)
    {
        // Carrier, faction and reachability are not considered here. Only free cells of higher
        // priority count, and (-1, 0, -1) with false means none was found.
        foundCell = map.storageCells.Where(cell => cell.Value > currentPriority && !map.HasItemAt(cell.Key))
            .OrderByDescending(cell => cell.Value).ThenBy(cell => cell.Key.DistanceTo(t.Position))
            .Select(cell => cell.Key).DefaultIfEmpty(new IntVec3(-1, 0, -1)).First();
        return foundCell.x >= 0;
    }
}

public static class PrisonBreakUtility
{
    /// <summary>In the stand-in, every prisoner tries to break out once in 60 days on average.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float InitiatePrisonBreakMtbDays(Pawn pawn) => 60f;
}

public class Bill_Mech
{
    /// <summary>Throws for a pawn with no mechanitor tracker.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual bool PawnAllowedToStartAnew(Pawn p) => p.mechanitor.CanControlMechs;
}

public abstract class WorkGiver_Scanner
{
    public abstract IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn);

    public abstract Job JobOnThing(Pawn pawn, Thing t, bool forced = false);
}

public abstract class WorkGiver_Warden : WorkGiver_Scanner
{
    public override IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn) => pawn.Map.mapPawns.PrisonersOfColony;
}
