/*
 * Runs the guard's processing job. The guard walks up to the prisoner, works beside them for a few
 * seconds under a progress bar, and then strips and equips the prisoner in one step.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace AutoPrisonProcessing;

public sealed class JobDriver_ProcessPrisoner : JobDriver
{
    private const TargetIndex PrisonerIndex = TargetIndex.A;

    private Pawn Prisoner => (Pawn)job.GetTarget(PrisonerIndex).Thing;

    public override bool TryMakePreToilReservations(bool errorOnFailed)
    {
        // Only one pawn at a time may hold the prisoner, so two guards never process the same
        // prisoner at once.
        return pawn.Reserve(Prisoner, job, 1, -1, null, errorOnFailed);
    }

    protected override IEnumerable<Toil> MakeNewToils()
    {
        this.FailOnDestroyedOrNull(PrisonerIndex);
        this.FailOnAggroMentalState(PrisonerIndex);
        // This check runs through the whole job, so the job ends if the prisoner leaves the prison
        // bed or room, is released or changes map before the final step.
        this.FailOn(() => !PrisonerProcessingUtility.CanProcess(pawn, Prisoner));

        yield return Toils_Goto.GotoThing(PrisonerIndex, PathEndMode.Touch);
        // Waits 180 ticks. The bar is drawn on the prisoner.
        yield return Toils_General.Wait(180).WithProgressBarToilDelay(PrisonerIndex, false, -0.5f);
        yield return Toils_General.Do(() => PrisonerProcessingUtility.ProcessPrisoner(pawn, Prisoner));
    }
}
