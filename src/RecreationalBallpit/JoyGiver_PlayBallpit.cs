/*
 * Gives the ballpit play job for a chosen building and allows it during gatherings.
 */
using RimWorld;
using Verse.AI;
using Verse;

namespace RecreationalBallpit;

public class JoyGiver_PlayBallpit : JoyGiver_InteractBuilding
{
    protected override Job TryGivePlayJob(Pawn pawn, Thing t)
    {
        return JobMaker.MakeJob(this.def.jobDef, t);
    }

    protected override bool CanDoDuringGathering => true;
}
