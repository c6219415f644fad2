/*
 * Gives a warden the processing job for a colony prisoner who can be processed, still needs it and
 * is not held by another pawn.
 */
using RimWorld;
using Verse;
using Verse.AI;

namespace AutoPrisonProcessing;

public sealed class WorkGiver_ProcessPrisoner : WorkGiver_Warden
{
    public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
    {
        if (t is not Pawn prisoner ||
            !PrisonerProcessingUtility.CanProcess(pawn, prisoner) ||
            !PrisonerProcessingUtility.NeedsProcessing(prisoner, pawn) ||
            !pawn.CanReserve(prisoner))
        {
            return null;
        }

        return JobMaker.MakeJob(APP_DefOf.APP_ProcessPrisoner, prisoner);
    }
}
