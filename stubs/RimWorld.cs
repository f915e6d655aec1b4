// Stand-in for RimWorld's RimWorld namespace (joy, buildings, defs of the base game) so the mod builds and runs here.
using System;
using System.Collections.Generic;
using System.Linq;
using Verse;
using Verse.AI;

namespace RimWorld;

[AttributeUsage(AttributeTargets.Class)]
public class DefOf : Attribute
{
}

public static class DefOfHelper
{
    // The host binds [DefOf] fields before any static constructor runs; nothing is left to check here.
    public static void EnsureInitializedInCtor(Type defOf)
    {
    }
}

public class Building : ThingWithComps
{
}

public enum RandomSocialMode
{
    Off,
    SuperActive
}

public static class SoundDefOf
{
    public static SoundDef PlayBilliards = new() { defName = "PlayBilliards" };
}

public static class TaleRecorder
{
    public static List<(string tale, object[] args)> tales = new();

    public static void RecordTale(string tale, params object[] args) => tales.Add((tale, args));
}

public enum JoyTickFullJoyAction
{
    None,
    EndJob
}

public static class JoyUtility
{
    public const float JoyPerTick = .0005f;

    public static void JoyTickCheckEnd(Pawn pawn, JoyTickFullJoyAction fullJoyAction = JoyTickFullJoyAction.EndJob, float extraJoyGainFactor = 1f, Building joySource = null)
    {
        pawn.joy = Math.Min(1f, pawn.joy + JoyPerTick * extraJoyGainFactor);
        if (pawn.joy >= 1f && fullJoyAction == JoyTickFullJoyAction.EndJob)
        {
            pawn.jobs.curDriver.EndJobWith(JobCondition.Succeeded);
        }
    }

    /// <summary>
    /// The thought is always added here; RimWorld adds it only when the pawn is in a room that
    /// counts as a recreation room.
    /// </summary>
    public static void TryGainRecRoomThought(Pawn pawn) => pawn.thoughts.Add("JoyActivityInRecRoom");
}

public class JoyGiverDef : Def
{
    public Type giverClass;
    public JobDef jobDef;
    public List<ThingDef> thingDefs = new();
    JoyGiver_InteractBuilding worker;

    public JoyGiver_InteractBuilding Worker
    {
        get
        {
            if (worker == null)
            {
                worker = (JoyGiver_InteractBuilding)Activator.CreateInstance(giverClass);
                worker.def = this;
            }
            return worker;
        }
    }
}

public abstract class JoyGiver_InteractBuilding
{
    public JoyGiverDef def;

    protected abstract Job TryGivePlayJob(Pawn pawn, Thing bestGame);

    protected virtual bool CanDoDuringGathering => false;

    public Job TryGiveJob(Pawn pawn)
    {
        // The first matching thing on the map that can be reserved is taken, with no check of
        // distance, forbidden state or path.
        Thing building = pawn.Map.things.FirstOrDefault(t => def.thingDefs.Contains(t.def) && pawn.CanReserve(t, def.jobDef.joyMaxParticipants));
        return building == null ? null : TryGivePlayJob(pawn, building);
    }

    public Job TryGiveJobInGatheringArea(Pawn pawn) => CanDoDuringGathering ? TryGiveJob(pawn) : null;
}
