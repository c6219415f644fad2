/*
 * Stand-in for the game, not the game: the think tree, jobs, toils, the job tracker and work scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse.AI;

public class ThinkNode
{
    public List<ThinkNode> subNodes = new();
    public int uniqueSaveKey;

    public int UniqueSaveKey => uniqueSaveKey;

    public IEnumerable<ThinkNode> ThisAndChildrenRecursive =>
        subNodes.SelectMany(node => node.ThisAndChildrenRecursive).Prepend(this);
}

public enum TargetIndex { A, B, C }

public struct LocalTargetInfo
{
    public Thing Thing;
}

public class Job
{
    public JobDef def;
    public readonly Thing[] targets = new Thing[3];

    public LocalTargetInfo GetTarget(TargetIndex ind) => new() { Thing = targets[(int)ind] };
}

public static class JobMaker
{
    public static Job MakeJob(JobDef def, Thing targetA)
    {
        var job = new Job { def = def };
        job.targets[0] = targetA;
        return job;
    }
}

public enum ToilCompleteMode { Instant, Delay, Never }

public class Toil
{
    public Pawn actor;
    public Action initAction;
    public Action tickAction;
    public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
    public int defaultDuration;

    /// <summary>The stand-in draws nothing.</summary>
    public Toil WithProgressBarToilDelay(TargetIndex ind, bool interpolateBetweenActorAndTarget = false, float offsetZ = -0.5f) => this;
}

public static class Toils_Goto
{
    /// <summary>Steps one cell a tick straight toward the thing until it is reached.</summary>
    public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
    {
        var toil = new Toil { defaultCompleteMode = ToilCompleteMode.Never };
        toil.tickAction = () =>
        {
            IntVec3 from = toil.actor.Position;
            IntVec3 to = toil.actor.jobs.curJob.GetTarget(ind).Thing.Position;
            if (peMode == PathEndMode.Touch ? from.AdjacentTo8WayOrInside(to) : from == to)
            {
                toil.actor.jobs.curDriver.ReadyForNextToil();
            }
            else
            {
                toil.actor.Position = new IntVec3(from.x + Math.Sign(to.x - from.x), 0, from.z + Math.Sign(to.z - from.z));
            }
        };
        return toil;
    }
}

public static class Toils_General
{
    public static Toil Wait(int ticks) => new() { defaultCompleteMode = ToilCompleteMode.Delay, defaultDuration = ticks };

    public static Toil Do(Action action) => new() { initAction = action };
}

public abstract class JobDriver
{
    public Pawn pawn;
    public Job job;
    private readonly List<Func<bool>> failConditions = new();
    private List<Toil> toils;
    private int curToilIndex = -1;
    private int ticksLeftThisToil;

    public abstract bool TryMakePreToilReservations(bool errorOnFailed);

    protected abstract IEnumerable<Toil> MakeNewToils();

    public void FailOn(Func<bool> condition) => failConditions.Add(condition);

    public void FailOnDestroyedOrNull(TargetIndex ind) => FailOn(() => job.GetTarget(ind).Thing?.Destroyed != false);

    public void FailOnAggroMentalState(TargetIndex ind) => FailOn(() => job.GetTarget(ind).Thing is Pawn { InAggroMentalState: true });

    internal void SetupToils()
    {
        toils = MakeNewToils().ToList();
        ReadyForNextToil();
    }

    public void ReadyForNextToil()
    {
        if (++curToilIndex >= toils.Count)
        {
            pawn.jobs.EndCurrentJob(JobCondition.Succeeded);
            return;
        }
        Toil toil = toils[curToilIndex];
        toil.actor = pawn;
        ticksLeftThisToil = toil.defaultDuration;
        toil.initAction?.Invoke();
        if (toil.defaultCompleteMode == ToilCompleteMode.Instant && pawn.jobs.curDriver == this)
        {
            ReadyForNextToil();
        }
    }

    internal void DriverTick()
    {
        if (failConditions.Any(condition => condition()))
        {
            pawn.jobs.EndCurrentJob(JobCondition.Incompletable);
            return;
        }
        Toil toil = toils[curToilIndex];
        toil.tickAction?.Invoke();
        if (toil.defaultCompleteMode == ToilCompleteMode.Delay && --ticksLeftThisToil <= 0)
        {
            ReadyForNextToil();
        }
    }
}

public enum JobCondition { Succeeded, Incompletable }

public class Pawn_JobTracker
{
    public Pawn pawn;
    public Job curJob;
    public JobDriver curDriver;
    public JobCondition lastJobCondition;

    public Pawn_JobTracker(Pawn pawn) => this.pawn = pawn;

    public void StartJob(Job job)
    {
        curJob = job;
        curDriver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
        curDriver.pawn = pawn;
        curDriver.job = job;
        if (curDriver.TryMakePreToilReservations(true))
        {
            curDriver.SetupToils();
        }
        else
        {
            EndCurrentJob(JobCondition.Incompletable);
        }
    }

    public void EndCurrentJob(JobCondition condition)
    {
        foreach (Thing target in pawn.Map.reservations.Where(claim => claim.Value == pawn).Select(claim => claim.Key).ToList())
        {
            pawn.Map.reservations.Remove(target);
        }
        lastJobCondition = condition;
        curJob = null;
        curDriver = null;
    }

    /// <summary>An idle colonist scans for work: the work givers of its active work types,
    /// highest priorityInType first, each over its things, closest first.</summary>
    public void JobTrackerTick()
    {
        if (curDriver != null)
        {
            curDriver.DriverTick();
            return;
        }
        if (pawn.Faction != Faction.OfPlayer)
        {
            return;
        }
        // Work givers of all work types are ranked by priorityInType alone. In the game, givers
        // are ordered by their work type's priority first, so priorityInType only ranks givers
        // within one work type.
        Job job = DefDatabase<WorkGiverDef>.AllDefs
            .Where(giver => pawn.workSettings.WorkIsActive(giver.workType))
            .OrderByDescending(giver => giver.priorityInType)
            .SelectMany(giver => giver.Worker.PotentialWorkThingsGlobal(pawn)
                .OrderBy(thing => thing.Position.DistanceTo(pawn.Position))
                .Select(thing => giver.Worker.JobOnThing(pawn, thing)))
            .FirstOrDefault(found => found != null);
        if (job != null)
        {
            StartJob(job);
        }
    }
}
