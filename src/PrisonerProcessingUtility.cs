/*
 * Holds the rules and actions behind prisoner processing. The job driver calls CanProcess and
 * ProcessPrisoner, and ProcessPrisoner strips weapons, inventory and non-uniform apparel, then
 * equips a uniform, handcuffs and shackles. Finally it moves the stripped items into storage. The
 * same apparel checks feed the escape multiplier and the shackle test used by the patches. The
 * optional jumpsuit and chain defs are looked up once by ResolveDefs, and code that depends on
 * them skips quietly when they are absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace AutoPrisonProcessing;

public static class PrisonerProcessingUtility
{
    /// <summary>
    /// Jumpsuit defs from another mod, looked up by name. The order here is the order of preference
    /// when choosing one to equip.
    /// </summary>
    private static readonly string[] PreferredJumpsuits =
    {
        "OCARINA_PrisonerJumpsuit_Orange",
        "OCARINA_PrisonerJumpsuit_Red",
        "OCARINA_PrisonerJumpsuit_Blue",
        "OCARINA_PrisonerJumpsuit_Custom"
    };

    /// <summary>
    /// Stays empty until ResolveDefs runs. Until then jumpsuits neither count as a uniform nor are
    /// spared from stripping.
    /// </summary>
    private static List<ThingDef> jumpsuitDefs = new List<ThingDef>();
    /// <summary>
    /// Null when the add-on's chains hediff is not present, in which case adding chains and their
    /// escape bonus are skipped.
    /// </summary>
    private static HediffDef prisonLaborChains;

    public static bool IsPrisonLaborLoaded
    {
        get { return ModsConfig.IsActive("avius.prisonlabor"); }
    }

    public static void ResolveDefs()
    {
        // Names with no matching def are dropped, so the list holds only jumpsuits that exist in
        // this game.
        jumpsuitDefs = PreferredJumpsuits
            .Select(name => DefDatabase<ThingDef>.GetNamedSilentFail(name))
            .Where(def => def != null)
            .ToList();

        prisonLaborChains = DefDatabase<HediffDef>.GetNamedSilentFail("PrisonLabor_PrisonerChains");
    }

    /// <summary>
    /// Used both as the job's running fail condition and as a guard inside ProcessPrisoner. It is
    /// only true for a living, spawned, non-hostile, visible colony prisoner on the warden's map
    /// who is in a prison bed or prison room.
    /// </summary>
    public static bool CanProcess(Pawn warden, Pawn prisoner)
    {
        if (warden == null || prisoner == null || prisoner.Destroyed || !prisoner.Spawned)
        {
            return false;
        }

        if (!prisoner.IsPrisonerOfColony || prisoner.Dead || prisoner.Map != warden.Map)
        {
            return false;
        }

        if (prisoner.InAggroMentalState || prisoner.Fogged())
        {
            return false;
        }

        return IsInPrisonIntakePlace(prisoner);
    }

    /// <summary>
    /// True when processing would change something. Each equipment step counts only if a matching
    /// item can actually be found, so a prisoner with nothing available is not flagged again and
    /// again. A null warden makes the search run from the prisoner without a reservation check.
    /// </summary>
    public static bool NeedsProcessing(Pawn prisoner, Pawn warden = null)
    {
        if (prisoner?.apparel == null)
        {
            return false;
        }

        if (HasForbiddenEquipment(prisoner))
        {
            return true;
        }

        // A missing uniform counts only when a jumpsuit or a robe part not yet worn can be reached.
        if (!HasPrisonUniform(prisoner) && HasAnyWearableUniformAvailable(prisoner, warden))
        {
            return true;
        }

        if (!IsWearing(APP_DefOf.APP_Handcuffs, prisoner) &&
            FindWearable(APP_DefOf.APP_Handcuffs, prisoner, warden) != null)
        {
            return true;
        }

        if (!IsWearing(APP_DefOf.APP_LegShackles, prisoner) &&
            FindWearable(APP_DefOf.APP_LegShackles, prisoner, warden) != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Stripping comes first, so the removed items are collected before anything new is put on. The
    /// uniform, handcuffs and shackles follow, then the chains. Confiscated items are moved last.
    /// </summary>
    public static void ProcessPrisoner(Pawn warden, Pawn prisoner)
    {
        if (!CanProcess(warden, prisoner))
        {
            return;
        }

        // Holds only the items whose drop succeeded.
        List<Thing> droppedOrStoredGear = StripForbiddenGear(warden, prisoner);

        EquipPrisonUniform(warden, prisoner);
        EquipIfAvailable(warden, prisoner, APP_DefOf.APP_Handcuffs);
        EquipIfAvailable(warden, prisoner, APP_DefOf.APP_LegShackles);
        ApplyPrisonLaborChains(prisoner);

        foreach (Thing thing in droppedOrStoredGear)
        {
            MoveToStorageOrDrop(warden, thing);
        }
    }

    /// <summary>
    /// Sums the suppression stat over worn apparel and adds 0.20 for chains. It then turns the sum
    /// into a factor below 1. For example, with the default reduction of 0.45, a sum of 0.55 gives
    /// normalized 1, reduction 0.45 and result 0.55. A sum of 1.1 is capped at normalized 1.5,
    /// giving reduction 0.675 and result 0.325.
    /// </summary>
    public static float EscapeChanceMultiplier(Pawn prisoner)
    {
        if (prisoner?.apparel == null)
        {
            return 1f;
        }

        float suppression = 0f;
        foreach (Apparel apparel in prisoner.apparel.WornApparel)
        {
            if (apparel?.def == null)
            {
                continue;
            }

            suppression += apparel.GetStatValue(APP_DefOf.APP_PrisonSuppression);
        }

        if (prisonLaborChains != null && prisoner.health?.hediffSet?.HasHediff(prisonLaborChains) == true)
        {
            suppression += 0.20f;
        }

        // With no suppression the result is exactly 1, which the escape patch treats as "leave
        // unchanged".
        if (suppression <= 0f)
        {
            return 1f;
        }

        float configuredReduction = AutoPrisonProcessingMod.Settings?.escapeReduction ?? 0.45f;
        float normalized = Math.Min(1.5f, suppression / 0.55f);
        // The 0.95 cap only takes effect when the setting exceeds about 0.633, so the factor never
        // falls below 0.05.
        float reduction = Math.Min(0.95f, configuredReduction * normalized);
        return 1f - reduction;
    }

    public static bool IsWearingLegShackles(Pawn pawn)
    {
        return IsWearing(APP_DefOf.APP_LegShackles, pawn);
    }

    /// <summary>
    /// Returns true only for a colony prisoner in the same prison cell or barracks as the thing. It
    /// covers work tables, recreation buildings and items in the "Books" category. Everything else
    /// keeps its forbidden state.
    /// </summary>
    public static bool ShouldAllowPrisonLaborUse(Thing thing, Pawn prisoner)
    {
        if (thing == null || prisoner == null || !ModsConfig.IsActive("avius.prisonlabor"))
        {
            return false;
        }

        if (!prisoner.IsPrisonerOfColony || !thing.Spawned || thing.Map != prisoner.Map)
        {
            return false;
        }

        Room thingRoom = thing.GetRoom();
        if (thingRoom == null || thingRoom != prisoner.GetRoom())
        {
            return false;
        }

        if (thingRoom.Role != RoomRoleDefOf.PrisonCell && thingRoom.Role != RoomRoleDefOf.PrisonBarracks)
        {
            return false;
        }

        if (thing is Building_WorkTable)
        {
            return true;
        }

        if (thing.def?.building?.joyKind != null)
        {
            return true;
        }

        ThingCategoryDef books = DefDatabase<ThingCategoryDef>.GetNamedSilentFail("Books");
        return books != null && thing.def?.thingCategories?.Contains(books) == true;
    }

    /// <summary>
    /// Turns on the add-on's work interaction and creates any missing trackers for policies and
    /// schedules. Each step checks first, so calling this again changes nothing already set.
    /// </summary>
    public static void EnsurePrisonLaborEnabled(Pawn prisoner)
    {
        if (!IsPrisonLaborLoaded || prisoner == null || !prisoner.IsPrisonerOfColony || prisoner.guest == null)
        {
            return;
        }

        PrisonerInteractionModeDef workOption = DefDatabase<PrisonerInteractionModeDef>.GetNamedSilentFail("PrisonLabor_workOption");
        if (workOption != null && !prisoner.guest.IsInteractionEnabled(workOption))
        {
            prisoner.guest.ToggleNonExclusiveInteraction(workOption, true);
        }

        // Work is only initialized when it was never enabled, so existing work priorities are
        // kept.
        if (prisoner.workSettings != null && !prisoner.workSettings.EverWork)
        {
            prisoner.workSettings.EnableAndInitialize();
        }

        if (prisoner.timetable == null)
        {
            prisoner.timetable = new Pawn_TimetableTracker(prisoner);
        }

        if (prisoner.outfits == null)
        {
            prisoner.outfits = new Pawn_OutfitTracker(prisoner);
        }

        if (prisoner.drugs == null)
        {
            prisoner.drugs = new Pawn_DrugPolicyTracker(prisoner);
        }

        if (prisoner.foodRestriction == null)
        {
            prisoner.foodRestriction = new Pawn_FoodRestrictionTracker(prisoner);
        }
    }

    /// <summary>
    /// A prisoner counts as taken in when lying in a bed set for prisoners, or when standing in a
    /// room whose role is a prison cell or barracks.
    /// </summary>
    private static bool IsInPrisonIntakePlace(Pawn prisoner)
    {
        Building_Bed bed = prisoner.CurrentBed();
        if (bed != null && bed.ForPrisoners)
        {
            return true;
        }

        Room room = prisoner.GetRoom();
        return room != null && (room.Role == RoomRoleDefOf.PrisonCell || room.Role == RoomRoleDefOf.PrisonBarracks);
    }

    /// <summary>
    /// True for any held weapon, any inventory item, or any worn apparel that is neither uniform,
    /// restraint nor underwear.
    /// </summary>
    private static bool HasForbiddenEquipment(Pawn prisoner)
    {
        if (prisoner.equipment?.Primary != null)
        {
            return true;
        }

        if (prisoner.inventory?.innerContainer?.Any == true)
        {
            return true;
        }

        return prisoner.apparel.WornApparel.Any(apparel => ShouldStrip(apparel));
    }

    /// <summary>
    /// Every item is dropped at the warden's position. Each collection is copied with ToList first,
    /// because dropping changes the collection being looped over.
    /// </summary>
    private static List<Thing> StripForbiddenGear(Pawn warden, Pawn prisoner)
    {
        var removed = new List<Thing>();

        if (prisoner.equipment != null)
        {
            foreach (ThingWithComps equipment in prisoner.equipment.AllEquipmentListForReading.ToList())
            {
                // Items that fail to drop stay on the prisoner and are not returned.
                if (prisoner.equipment.TryDropEquipment(equipment, out ThingWithComps dropped, warden.Position))
                {
                    removed.Add(dropped);
                }
            }
        }

        foreach (Apparel apparel in prisoner.apparel.WornApparel.ToList())
        {
            if (!ShouldStrip(apparel))
            {
                continue;
            }

            if (prisoner.apparel.TryDrop(apparel, out Apparel dropped, warden.Position))
            {
                removed.Add(dropped);
            }
        }

        if (prisoner.inventory?.innerContainer != null)
        {
            foreach (Thing thing in prisoner.inventory.innerContainer.ToList())
            {
                if (prisoner.inventory.innerContainer.TryDrop(thing, warden.Position, prisoner.Map, ThingPlaceMode.Near, out Thing resultingThing))
                {
                    removed.Add(resultingThing);
                }
            }
        }

        return removed;
    }

    /// <summary>
    /// Keeps underwear and the processing items, so those are never removed. Items with no def are
    /// also left on.
    /// </summary>
    private static bool ShouldStrip(Apparel apparel)
    {
        if (apparel?.def == null)
        {
            return false;
        }

        if (IsProcessingDef(apparel.def) || IsUnderwear(apparel.def))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Matches on the lowercase defName containing "underwear" or "underpant", or the label
    /// containing "underwear". Any apparel tag containing "under" in any case also matches.
    /// </summary>
    private static bool IsUnderwear(ThingDef def)
    {
        string defName = def.defName.ToLowerInvariant();
        string label = (def.label ?? string.Empty).ToLowerInvariant();

        if (defName.Contains("underwear") ||
            defName.Contains("underpant") ||
            label.Contains("underwear") ||
            def.apparel?.tags?.Any(tag => tag.IndexOf("under", StringComparison.OrdinalIgnoreCase) >= 0) == true)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The robe parts, handcuffs, shackles and any resolved jumpsuit.
    /// </summary>
    private static bool IsProcessingDef(ThingDef def)
    {
        return def == APP_DefOf.APP_PrisonRobeTop ||
               def == APP_DefOf.APP_PrisonRobeBottom ||
               def == APP_DefOf.APP_Handcuffs ||
               def == APP_DefOf.APP_LegShackles ||
               jumpsuitDefs.Contains(def);
    }

    /// <summary>
    /// One jumpsuit is enough on its own, while the robe only counts with both top and bottom worn.
    /// </summary>
    private static bool HasPrisonUniform(Pawn prisoner)
    {
        if (jumpsuitDefs.Any(def => IsWearing(def, prisoner)))
        {
            return true;
        }

        return IsWearing(APP_DefOf.APP_PrisonRobeTop, prisoner) &&
               IsWearing(APP_DefOf.APP_PrisonRobeBottom, prisoner);
    }

    /// <summary>
    /// Finding a robe part not yet worn counts as available, even though a full robe needs both.
    /// </summary>
    private static bool HasAnyWearableUniformAvailable(Pawn prisoner, Pawn warden)
    {
        if (jumpsuitDefs.Any(def => FindWearable(def, prisoner, warden) != null))
        {
            return true;
        }

        return (!IsWearing(APP_DefOf.APP_PrisonRobeTop, prisoner) &&
                FindWearable(APP_DefOf.APP_PrisonRobeTop, prisoner, warden) != null) ||
               (!IsWearing(APP_DefOf.APP_PrisonRobeBottom, prisoner) &&
                FindWearable(APP_DefOf.APP_PrisonRobeBottom, prisoner, warden) != null);
    }

    private static void EquipPrisonUniform(Pawn warden, Pawn prisoner)
    {
        if (HasPrisonUniform(prisoner))
        {
            return;
        }

        // Takes the first jumpsuit in preference order that can be found. If none is found, each
        // robe part is equipped on its own if found, so a prisoner may end up with only one part.
        ThingDef jumpsuit = jumpsuitDefs.FirstOrDefault(def => FindWearable(def, prisoner, warden) != null);
        if (jumpsuit != null)
        {
            EquipIfAvailable(warden, prisoner, jumpsuit);
            return;
        }

        EquipIfAvailable(warden, prisoner, APP_DefOf.APP_PrisonRobeTop);
        EquipIfAvailable(warden, prisoner, APP_DefOf.APP_PrisonRobeBottom);
    }

    /// <summary>
    /// Returns false when the def is null, already worn or not found.
    /// </summary>
    private static bool EquipIfAvailable(Pawn warden, Pawn prisoner, ThingDef apparelDef)
    {
        if (apparelDef == null || IsWearing(apparelDef, prisoner))
        {
            return false;
        }

        Apparel apparel = FindWearable(apparelDef, prisoner, warden);
        if (apparel == null)
        {
            return false;
        }

        if (apparel.Spawned)
        {
            // The item is removed from the map so it can move into the prisoner's worn apparel.
            apparel.DeSpawn();
        }

        // Worn as locked apparel; any item it replaces is dropped.
        prisoner.apparel.Wear(apparel, true, true);
        return true;
    }

    /// <summary>
    /// Finds the closest matching apparel reachable from the prisoner's position, with no distance
    /// limit in practice. It skips forbidden and burning items. Reservation is checked only when a
    /// warden is given.
    /// </summary>
    private static Apparel FindWearable(ThingDef apparelDef, Pawn prisoner, Pawn warden)
    {
        if (apparelDef == null || prisoner?.Map == null)
        {
            return null;
        }

        // Paths and the forbidden check use the warden when present, otherwise the prisoner.
        Pawn searcher = warden ?? prisoner;
        TraverseParms parms = TraverseParms.For(searcher, Danger.Some, TraverseMode.ByPawn, false, false, false, true);
        Thing found = GenClosest.ClosestThingReachable(
            prisoner.Position,
            prisoner.Map,
            ThingRequest.ForDef(apparelDef),
            PathEndMode.Touch,
            parms,
            9999f,
            thing =>
            {
                return thing is Apparel apparel &&
                       !apparel.IsForbidden(searcher) &&
                       (warden == null || searcher.CanReserve(thing)) &&
                       !apparel.IsBurning();
            });

        return found as Apparel;
    }

    private static bool IsWearing(ThingDef def, Pawn pawn)
    {
        if (def == null || pawn?.apparel == null)
        {
            return false;
        }

        return pawn.apparel.WornApparel.Any(apparel => apparel.def == def);
    }

    /// <summary>
    /// Makes sure the add-on's chains hediff exists with severity at least 0.95. A higher existing
    /// severity is kept.
    /// </summary>
    private static void ApplyPrisonLaborChains(Pawn prisoner)
    {
        if (prisonLaborChains == null || prisoner.health?.hediffSet == null)
        {
            return;
        }

        Hediff hediff = prisoner.health.hediffSet.GetFirstHediffOfDef(prisonLaborChains);
        if (hediff != null)
        {
            hediff.Severity = Math.Max(hediff.Severity, 0.95f);
            return;
        }

        hediff = HediffMaker.MakeHediff(prisonLaborChains, prisoner);
        hediff.Severity = 0.95f;
        prisoner.health.AddHediff(hediff);
    }

    /// <summary>
    /// Puts a dropped item back on the map near the warden if needed. If a better storage cell
    /// exists for the warden's faction, the item is moved there at once by despawning and placing
    /// it, not by hauling.
    /// </summary>
    private static void MoveToStorageOrDrop(Pawn warden, Thing thing)
    {
        if (thing == null || thing.Destroyed || warden?.Map == null)
        {
            return;
        }

        Map map = warden.Map;
        if (!thing.Spawned)
        {
            GenPlace.TryPlaceThing(thing, warden.Position, map, ThingPlaceMode.Near);
        }

        // Placing can fail, and in that case the item is left where it is.
        if (!thing.Spawned)
        {
            return;
        }

        if (StoreUtility.TryFindBestBetterStoreCellFor(thing, warden, map, StoragePriority.Unstored, warden.Faction, out IntVec3 best, true))
        {
            if (thing.Spawned)
            {
                thing.DeSpawn();
            }

            GenPlace.TryPlaceThing(thing, best, map, ThingPlaceMode.Near);
        }
    }
}
