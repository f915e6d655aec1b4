/*
 * Runs a pawn's ballpit play. The pawn walks to a random cell of the building, then stays in a
 * 350-tick toil. Four times in that toil it shoves nearby simulated balls, plays a sound and
 * throws 3 to 6 ball motes around itself. It gains joy each tick until the job's joy duration
 * passes. Several pawns can share one building up to the def's participant limit.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.Sound;
using RimWorld;

namespace RecreationalBallpit;

public class JobDriver_PlayBallpit : JobDriver
{
    private const int ShotDuration = 700;

    public override bool TryMakePreToilReservations(bool errorOnFailed)
    {
        // Reserves the building for up to joyMaxParticipants pawns.
        return pawn.Reserve(job.targetA, job, job.def.joyMaxParticipants, 0, null, errorOnFailed);
    }

    protected override IEnumerable<Toil> MakeNewToils()
    {
        this.EndOnDespawnedOrNull(TargetIndex.A);
        // The cell is chosen once, when the toils are built.
        yield return Toils_Goto.GotoCell(TargetThingA.OccupiedRect().RandomCell, PathEndMode.OnCell);
        Toil result = new Toil();
        result.initAction = delegate
        {
            job.locomotionUrgency = LocomotionUrgency.Walk;
        };
        result.tickAction = delegate
        {
            // As the 350-tick delay counts down, this fires at 325, 225, 125 and 25 ticks left.
            if ((ticksLeftThisToil - 25) % 100 == 0)
            {
                BallpitMotionComp ballpit = TargetThingA.TryGetComp<BallpitMotionComp>();
                // The comp has been loaded but not yet drawn, so play ends at once.
                if (ballpit.justRespawned)
                {
                    EndJobWith(JobCondition.Succeeded);
                    return;
                }
                Vector3 drawPosNow = pawn.DrawPos;
                for (int index = 0; index < ballpit.maxBalls; index++)
                {
                    // Sets the shared gaps that Collide reads. Radius 1.2 with scale 15 gives a
                    // much stronger push than a pawn's per-tick push.
                    ballpit.tempSharedVarX = Mathf.Abs(drawPosNow.x - ballpit.ballProperties[index].position.x);
                    if (ballpit.tempSharedVarX < 1.2f)
                    {
                        ballpit.tempSharedVarY = Mathf.Abs(drawPosNow.z - ballpit.ballProperties[index].position.z);
                        if (ballpit.tempSharedVarY < 1.2f)
                        {
                            ballpit.Collide(ballpit.ballProperties[index], drawPosNow, 1.2f, 15);
                        }
                    }
                }
                SoundDefOf.PlayBilliards.PlayOneShot(new TargetInfo(pawn.Position, pawn.Map, false));

                // Integer range with an exclusive top, so 3 to 6 throws.
                int amountOfBallsKnocked = Rand.Range(3, 7);
                var distanceAroundToScatter = 3;
                // The scatter area is a 7x7 block centred on the pawn, since the maxima are
                // exclusive.
                var zDMin = pawn.Position.z - distanceAroundToScatter;
                var zDMax = pawn.Position.z + distanceAroundToScatter + 1;
                var xDMin = pawn.Position.x - distanceAroundToScatter;
                var xDMax = pawn.Position.x + distanceAroundToScatter + 1;
                for (int i = 0; i < amountOfBallsKnocked; i++)
                {
                    var randX = Rand.Range(xDMin, xDMax);
                    var randZ = Rand.Range(zDMin, zDMax);
                    // A roll that lands on the pawn's own cell is skipped, so fewer balls may fly.
                    if (randX != pawn.Position.x || randZ != pawn.Position.z)
                    {
                        // Picks one of the 11 ball colours, 0..10.
                        int randomlySelectedBallIndex = Rand.Range(0, 11);
                        ThrowObjectAt(pawn, new IntVec3(randX, pawn.Position.y, randZ), RecreationalBallpit.BallFromNumber(randomlySelectedBallIndex));
                    }
                }
            }
            // Ends on total joy time since the job started, independent of the toil's delay.
            if (Find.TickManager.TicksGame > startTick + job.def.joyDuration)
            {
                EndJobWith(JobCondition.Succeeded);
            }
            else
            {
                JoyUtility.JoyTickCheckEnd(pawn, JoyTickFullJoyAction.None, 1f, (Building)TargetThingA);
            }
        };
        result.socialMode = RandomSocialMode.SuperActive;
        result.defaultCompleteMode = ToilCompleteMode.Delay;
        result.defaultDuration = 350;
        result.AddFinishAction(delegate
        {
            JoyUtility.TryGainRecRoomThought(pawn);
        });
        yield return result;
    }
    private static void ThrowObjectAt(Pawn thrower, IntVec3 targetCell, ThingDef mote)
    {
        // Throws nothing where motes shouldn't show or the map's mote cap is reached.
        if (!GenView.ShouldSpawnMotesAt(thrower.Position, thrower.Map) || thrower.Map.moteCounter.Saturated)
        {
            return;
        }
        float speed = Rand.Range(4f, 7.5f);
        Vector3 targetPosition = targetCell.ToVector3Shifted();
        // Levels the target with the thrower so the direction and distance are horizontal.
        targetPosition.y = thrower.DrawPos.y;
        // The cast needs the ball def to produce a MoteThrown.
        MoteThrown moteThrown = (MoteThrown)ThingMaker.MakeThing(mote);
        moteThrown.Scale = 1f;
        moteThrown.rotationRate = Rand.Range(-300, 300);
        moteThrown.exactPosition = thrower.DrawPos;
        moteThrown.SetVelocity(Vector3Utility.AngleFlat(targetPosition - moteThrown.exactPosition), speed);
        // Air time is horizontal distance over speed, rounded. A distance of 3 at speed 5 gives
        // 0.6, which rounds to 1.
        moteThrown.airTimeLeft = Mathf.RoundToInt(GenGeo.MagnitudeHorizontal(moteThrown.exactPosition - targetPosition) / speed);
        GenSpawn.Spawn(moteThrown, thrower.Position, thrower.Map, WipeMode.Vanish);
    }

    public override object[] TaleParameters()
    {
        // Supplies the pawn and the building's def for tales.
        return new object[]
        {
            pawn,
            TargetA.Thing.def
        };
    }
}
