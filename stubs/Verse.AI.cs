// Stand-in for RimWorld's Verse.AI namespace (jobs, toils, drivers) so the mod builds and runs here.
using System;
using System.Collections.Generic;
using System.Linq;
using RimWorld;

namespace Verse.AI;

public enum JobCondition
{
    None,
    Succeeded,
    Incompletable
}

public enum TargetIndex
{
    A
}

public enum PathEndMode
{
    OnCell
}

public enum LocomotionUrgency
{
    None,
    Walk
}

public enum ToilCompleteMode
{
    Instant,
    Delay
}

public class JobDef : Def
{
    public Type driverClass;
    public int joyDuration = 4000;
    public int joyMaxParticipants = 1;
    public string taleOnCompletion;
}

public struct LocalTargetInfo
{
    public Thing Thing;
    public static implicit operator LocalTargetInfo(Thing thing) => new LocalTargetInfo { Thing = thing };
}

public class Job
{
    public JobDef def;
    public LocalTargetInfo targetA;
    public LocomotionUrgency locomotionUrgency;
}

public static class JobMaker
{
    public static Job MakeJob(JobDef def, LocalTargetInfo targetA) => new Job { def = def, targetA = targetA };
}

public class Toil
{
    public Pawn actor;
    public Action initAction, tickAction;
    public RandomSocialMode socialMode;
    public ToilCompleteMode defaultCompleteMode = ToilCompleteMode.Instant;
    public int defaultDuration;
    public List<Action> finishActions = new();

    public void AddFinishAction(Action action) => finishActions.Add(action);
}

public static class Toils_Goto
{
    // The stand-in's pawns step straight onto the cell.
    public static Toil GotoCell(IntVec3 cell, PathEndMode peMode)
    {
        var toil = new Toil();
        toil.initAction = () => toil.actor.Position = cell;
        return toil;
    }
}

public abstract class JobDriver
{
    public Pawn pawn;
    public Job job;
    public int startTick;
    public int ticksLeftThisToil;
    public JobCondition endedWith;
    List<Toil> toils;
    int curToilIndex = -1;
    readonly List<Func<bool>> endConditions = new();

    public LocalTargetInfo TargetA => job.targetA;
    public Thing TargetThingA => job.targetA.Thing;

    public abstract bool TryMakePreToilReservations(bool errorOnFailed);

    protected abstract IEnumerable<Toil> MakeNewToils();

    public virtual object[] TaleParameters() => new object[] { pawn };

    public void EndOnDespawnedOrNull(TargetIndex ind) => endConditions.Add(() => TargetThingA is not { Spawned: true });

    public void Start()
    {
        startTick = Find.TickManager.TicksGame;
        toils = MakeNewToils().ToList();
        ReadyForNextToil();
    }

    public void DriverTick()
    {
        if (endConditions.Any(ended => ended()))
        {
            EndJobWith(JobCondition.Incompletable);
            return;
        }
        Toil toil = toils[curToilIndex];
        ticksLeftThisToil--;
        toil.tickAction?.Invoke();
        if (endedWith == JobCondition.None && toil.defaultCompleteMode == ToilCompleteMode.Delay && ticksLeftThisToil <= 0)
        {
            ReadyForNextToil();
        }
    }

    void ReadyForNextToil()
    {
        RunFinishActions();
        if (++curToilIndex == toils.Count)
        {
            EndJobWith(JobCondition.Succeeded);
            return;
        }
        Toil toil = toils[curToilIndex];
        toil.actor = pawn;
        ticksLeftThisToil = toil.defaultDuration;
        toil.initAction?.Invoke();
        if (endedWith == JobCondition.None && toil.defaultCompleteMode == ToilCompleteMode.Instant)
        {
            ReadyForNextToil();
        }
    }

    // The current toil's finish actions; none once the last toil has been left.
    void RunFinishActions() => toils.ElementAtOrDefault(curToilIndex)?.finishActions.ForEach(a => a());

    public void EndJobWith(JobCondition condition)
    {
        if (endedWith != JobCondition.None)
        {
            return;
        }
        endedWith = condition;
        RunFinishActions();
        pawn.Map.reservations.RemoveAll(r => r.job == job);
        pawn.jobs.curDriver = null;
        if (condition == JobCondition.Succeeded && job.def.taleOnCompletion != null)
        {
            TaleRecorder.RecordTale(job.def.taleOnCompletion, TaleParameters());
        }
    }
}

public class Pawn_JobTracker
{
    public Pawn pawn;
    public JobDriver curDriver;

    // Makes the job's driver; a refused reservation means the job does not start.
    public JobDriver StartJob(Job job)
    {
        // Unlike RimWorld, whose StartJob returns nothing and first ends the pawn's current job,
        // this one returns the new driver, or null when the reservation is refused, and leaves any
        // earlier driver running unless the new one starts.
        var driver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
        (driver.pawn, driver.job) = (pawn, job);
        if (!driver.TryMakePreToilReservations(false))
        {
            return null;
        }
        curDriver = driver;
        driver.Start();
        return driver;
    }
}
