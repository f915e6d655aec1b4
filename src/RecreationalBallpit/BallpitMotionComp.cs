/*
 * Simulates and draws the balls inside a ballpit building. PostSpawnSetup works out inset
 * boundaries around the building's centre cell and fills the ball array. At higher game speeds
 * CompTick lets several game ticks pass and then runs one step, in this order: ball-on-ball
 * pushes, pushes from the mouse, pushes from pawns, then wall bounce, friction and movement. When
 * speed-up is on, that step is scaled by the prebaked tables, indexed by how many ticks it stands
 * for. Callers write per-axis gaps into tempSharedVarX/Y before calling Collide, and the play job
 * driver uses the same fields. PostDraw draws every active ball with one of 11 shared meshes.
 */
using System;
using UnityEngine;
using Verse;

namespace RecreationalBallpit;

public class BallpitMotionComp : ThingComp
{

    /// <summary>
    /// Count of active balls. Every loop stops here, even when more slots of ballProperties are
    /// filled.
    /// </summary>
    public int maxBalls = 200;

    //Extra settings
    private bool skippedAFrameAndBallsSpeedUpWithTime = true;

    /// <summary>
    /// Sets the size of ballProperties and of the CPU score table in the mod class.
    /// </summary>
    public static int hardCap = 2000;
    public static float ballRadius = .085f;
    public static float windResistance = .985f;
    public BallpitDynamicBallProperties[] ballProperties;
    /// <summary>
    /// Number of filled slots. It only grows, so lowering maxBalls keeps the old balls for later
    /// reuse.
    /// </summary>
    public int amountInstantiated;
    public float separationDistance;
    IntVec3 middle;
    bool skippedAFrame = false;
    /// <summary>
    /// Number of game ticks the next simulated step stands for. It is 1 at normal speed and is
    /// reset to 1 after each step.
    /// </summary>
    int tickIteratingNow = 1;

    //Boundaries
    public float topBoundary;
    public float bottomBoundary;
    public float leftBoundary;
    public float rightBoundary;

    //Shared temporary variables
    public float tempSharedVarX;
    /// <summary>
    /// Per-axis absolute gaps that the caller sets right before Collide. Collide reads these
    /// instead of parameters, so both must be current.
    /// </summary>
    public float tempSharedVarY;
    /// <summary>
    /// Starts as 0.3 for the outer mouse box. PostSpawnSetup then raises it by ballRadius to 0.385
    /// for the push radius.
    /// </summary>
    private float mouseInBallpitSize = .3f;
    public float pawnInBallpitSize = .4f;

    //We need these because mice have no height data and pawns will be at different heights, invisible
    private float topBoundaryForMouse;
    private float bottomBoundaryForMouse;
    private float leftBoundaryForMouse;
    private float rightBoundaryForMouse;

    //Ditto
    private float topBoundaryForPawns;
    private float bottomBoundaryForPawns;
    private float leftBoundaryForPawns;
    private float rightBoundaryForPawns;

    //For job driver use
    public bool justRespawned; //For mesh rendering whilst paused

    public override void PostSpawnSetup(bool respawningAfterLoad)
    {
        base.PostSpawnSetup(respawningAfterLoad);
        justRespawned = respawningAfterLoad;
        amountInstantiated = 0;
        // Sized to the cap up front, so SetNewMaxBalls only fills slots and never reallocates.
        ballProperties = new BallpitDynamicBallProperties[hardCap]; //Make suuure we can always accomodate max balls, just a tiny bit of overhead
        separationDistance = ballRadius * 2 + .0000005f; //.0000005 is to fix for rounding errors at the 3rd decimal where calculated distance was exactly equal to sep
        this.middle = this.parent.OccupiedRect().CenterCell;
        topBoundary = middle.z + 2 - .283333f; //Boundaries are so balls dont enter the edges and come out god knows where
        // For a centre cell at (10,10): top 11.716667, bottom 9.566667, left 9.216667, right
        // 11.783333. This is an inset box inside x 9..12 and z 9..12.
        bottomBoundary = middle.z - 1 + .566667f;
        leftBoundary = middle.x - 1 + .216667f;
        rightBoundary = middle.x + 2 - .216667f;
        topBoundaryForMouse = topBoundary + mouseInBallpitSize;
        bottomBoundaryForMouse = bottomBoundary - mouseInBallpitSize;
        rightBoundaryForMouse = rightBoundary + mouseInBallpitSize;
        leftBoundaryForMouse = leftBoundary - mouseInBallpitSize;
        topBoundaryForPawns = topBoundary + pawnInBallpitSize;
        bottomBoundaryForPawns = bottomBoundary - pawnInBallpitSize;
        rightBoundaryForPawns = rightBoundary + pawnInBallpitSize;
        leftBoundaryForPawns = leftBoundary - pawnInBallpitSize;
        // This must come after the mouse boxes are computed. Otherwise the boxes would use 0.385
        // instead of 0.3.
        mouseInBallpitSize += ballRadius;
        SetNewMaxBalls(RecBallpitSettings.ballAmount);
    }
    public void SetNewMaxBalls(int amount)
    {
        // Clamped to 0..hardCap. A setting of 2500 becomes 2000.
        amount = Math.Max(0, Math.Min(amount, hardCap));
        while (amount > amountInstantiated)
        {
            // Only slots past amountInstantiated get new random balls. Existing balls keep their
            // positions.
            ballProperties[amountInstantiated++] = new BallpitDynamicBallProperties(this);
        }
        maxBalls = amount;
        // The clamped value is written back to the shared settings and the entry box text, so
        // every ballpit and the settings window agree.
        if (RecBallpitSettings.ballAmount != amount)
        {
            RecBallpitSettings.ballAmountEditBuffer = amount.ToString();
            RecBallpitSettings.ballAmount = amount;
        }
    }

    //These aren't actually vectors anymore(i hate vectors so much). These numbers are just temporary variables for specifying movement in a direction
    public void Collide(BallpitDynamicBallProperties ballA, BallpitDynamicBallProperties ballB, float detectionBounds, float dampScale = 200f)
    {
        // Distance comes from the gaps the caller stored. The push grows linearly as the balls
        // overlap: with bounds 0.17, a distance of 0.085 and a scale of 180, it is 0.5/180, about
        // 0.0028.
        float distance = FindDistance(tempSharedVarX, tempSharedVarY);
        if (distance < detectionBounds)
        {
            float dampedDistance = ((detectionBounds - distance) / detectionBounds) / dampScale;
            if (skippedAFrameAndBallsSpeedUpWithTime)
            {
                // Makes up for the skipped ticks. At tickIteratingNow 3 the push is multiplied by
                // 2.4.
                dampedDistance *= preBakedAppropriateTimeToCollisionForceScales[tickIteratingNow];
            }
            // The angle points from A toward B. A loses and B gains the same velocity along it, so
            // the pair separates symmetrically.
            float slope = Mathf.Atan2(ballB.position.z - ballA.position.z, ballB.position.x - ballA.position.x);
            float xNudge = dampedDistance * Mathf.Cos(slope);
            float yNudge = dampedDistance * Mathf.Sin(slope);
            ballA.xVel -= xNudge;
            ballA.yVel -= yNudge;
            ballB.xVel += xNudge;
            ballB.yVel += yNudge;
        }
    }

    public void Collide(BallpitDynamicBallProperties ball, Vector3 location, float detectionBounds, float dampScale = 10f)
    {
        // One-sided version: only the ball moves, pushed directly away from the location, such as
        // the mouse or a pawn.
        float distance = FindDistance(tempSharedVarX, tempSharedVarY);
        if (distance < detectionBounds)
        {
            float dampedDistance = ((detectionBounds - distance) / detectionBounds) / dampScale;
            if (skippedAFrameAndBallsSpeedUpWithTime)
            {
                dampedDistance *= preBakedAppropriateTimeToCollisionForceScales[tickIteratingNow];
            }
            float slope = Mathf.Atan2(location.z - ball.position.z, location.x - ball.position.x);
            ball.xVel -= dampedDistance * Mathf.Cos(slope);
            ball.yVel -= dampedDistance * Mathf.Sin(slope);
        }
    }

    public override void CompTick()
    {
        base.CompTick();
        if (this.parent.Spawned)
        {
            // At 3x speed, the first two ticks only advance tickIteratingNow to 3 and return. The
            // third tick runs one step with index 3.
            if (Find.TickManager.TickRateMultiplier > tickIteratingNow)
            {
                tickIteratingNow++;
                skippedAFrame = true;
                return;
            }
            // Keeps the index inside the 25-entry prebaked tables.
            if (tickIteratingNow > 24)
            {
                tickIteratingNow = 24; //Really should not happen, sanity check cap
            }
            // Builds the shared meshes on first use. It is called here and in PostDraw, whichever
            // runs first.
            RecreationalBallpit.InitialiseBalls();
            // Picks up changes made in the settings window.
            if (this.maxBalls != RecBallpitSettings.ballAmount)
            {
                this.SetNewMaxBalls(RecBallpitSettings.ballAmount);
            }
            skippedAFrameAndBallsSpeedUpWithTime = skippedAFrame && RecBallpitSettings.ballsSpeedUpWithTime; //If we skipped a frame and we want speedup in the settings, enable that

            Vector3 mousePos = UI.MouseMapPosition();
            bool mouseInBallpit = false;
            // Cheap box test, so balls are only tested against the mouse when it is near the pit.
            if (mousePos.x > leftBoundaryForMouse && mousePos.x < rightBoundaryForMouse && mousePos.z < topBoundaryForMouse && mousePos.z > bottomBoundaryForMouse)
            {
                mouseInBallpit = true;
            }
            // Each unordered pair is visited once, which is n(n-1)/2 checks. The mod class shows
            // this count as the CPU score.
            for (int baseBall = 0; baseBall < this.maxBalls; baseBall++)
            {
                BallpitDynamicBallProperties calcBall = ballProperties[baseBall];
                //Collisions

                //With balls

                for (int nextBall = baseBall + 1; nextBall < this.maxBalls; nextBall++)
                {
                    BallpitDynamicBallProperties otherCalcBall = ballProperties[nextBall];
                    this.tempSharedVarX = Mathf.Abs(calcBall.position.x - otherCalcBall.position.x);

                    // Per-axis rejection before the square root, which Collide takes only for near
                    // pairs.
                    if (this.tempSharedVarX < separationDistance)
                    {
                        this.tempSharedVarY = Mathf.Abs(calcBall.position.z - otherCalcBall.position.z);

                        if (this.tempSharedVarY < separationDistance)
                        {
                            this.Collide(calcBall, otherCalcBall, separationDistance, 180f);
                        }
                    }
                }

                //With mouse

                if (mouseInBallpit)
                {
                    this.tempSharedVarX = Mathf.Abs(mousePos.x - calcBall.position.x);

                    if (this.tempSharedVarX < mouseInBallpitSize)
                    {
                        this.tempSharedVarY = Mathf.Abs(mousePos.z - calcBall.position.z);

                        if (this.tempSharedVarY < mouseInBallpitSize)
                        {
                            this.Collide(calcBall, mousePos, mouseInBallpitSize, 50);
                        }
                    }
                }
            }

            //With pawns (bruh)

            foreach (Pawn currentPawn in this.parent.Map.mapPawns.AllPawns)
            {
                if (currentPawn is not null)
                {
                    var drawPos = currentPawn.DrawPos;
                    // A pawn only pushes balls when its draw position is inside the pit box
                    // widened by pawnInBallpitSize.
                    if (currentPawn.Spawned && drawPos.x > this.leftBoundaryForPawns && drawPos.x < this.rightBoundaryForPawns && drawPos.z > this.bottomBoundaryForPawns && drawPos.z < this.topBoundaryForPawns)
                    {
                        for (int baseBall = 0; baseBall < this.maxBalls; baseBall++)
                        {
                            BallpitDynamicBallProperties calcBall = ballProperties[baseBall];
                            this.tempSharedVarX = Mathf.Abs(drawPos.x - calcBall.position.x);

                            if (this.tempSharedVarX < this.pawnInBallpitSize)
                            {
                                this.tempSharedVarY = Mathf.Abs(drawPos.z - calcBall.position.z);

                                if (this.tempSharedVarY < this.pawnInBallpitSize)
                                {
                                    this.Collide(calcBall, drawPos, this.pawnInBallpitSize, 130f);
                                }
                            }
                        }
                    }
                }
            }
            // Speed-up step: walls reflect without extra damping, and friction and travel are
            // scaled by the tables.
            if (skippedAFrameAndBallsSpeedUpWithTime)
            {
                for (int index = 0; index < this.maxBalls; index++)
                {
                    // At index 3 friction multiplies velocity by 0.985^4, about 0.941, and
                    // movement multiplies it by 1.9.
                    BallpitDynamicBallProperties calcBall = ballProperties[index];
                    //Bounce off walls
                    if (calcBall.position.z < bottomBoundary)
                    {
                        // Abs forces the velocity inward whatever its sign, so a ball still past
                        // the wall on the next step isn't flipped back out.
                        calcBall.yVel = Math.Abs(calcBall.yVel);
                    }
                    else if (calcBall.position.z > topBoundary)
                    {
                        calcBall.yVel = -Math.Abs(calcBall.yVel);
                    }

                    if (calcBall.position.x < leftBoundary)
                    {
                        calcBall.xVel = Math.Abs(calcBall.xVel);
                    }
                    else if (calcBall.position.x > rightBoundary)
                    {
                        calcBall.xVel = -Math.Abs(calcBall.xVel);
                    }

                    //Friction from wind
                    calcBall.xVel *= preBakedAppropriateTimeToWindResistanceScales[tickIteratingNow];
                    calcBall.yVel *= preBakedAppropriateTimeToWindResistanceScales[tickIteratingNow];

                    //Movement
                    calcBall.position.x += calcBall.xVel * preBakedAppropriateTimeToSpeedScales[tickIteratingNow];
                    calcBall.position.z += calcBall.yVel * preBakedAppropriateTimeToSpeedScales[tickIteratingNow];
                }
            }
            else
            {
                for (int index = 0; index < this.maxBalls; index++)
                {
                    BallpitDynamicBallProperties calcBall = ballProperties[index];
                    // Normal-speed step. A ball touching a wall is damped by 0.75 in place of the
                    // usual wind factor.
                    bool hitBoundary = false;
                    //Bounce off walls
                    if (calcBall.position.z < bottomBoundary)
                    {
                        calcBall.yVel = Math.Abs(calcBall.yVel);
                        hitBoundary = true;
                    }
                    else if (calcBall.position.z > topBoundary)
                    {
                        calcBall.yVel = -Math.Abs(calcBall.yVel);
                        hitBoundary = true;
                    }

                    if (calcBall.position.x < leftBoundary)
                    {
                        calcBall.xVel = Math.Abs(calcBall.xVel);
                        hitBoundary = true;
                    }
                    else if (calcBall.position.x > rightBoundary)
                    {
                        calcBall.xVel = -Math.Abs(calcBall.xVel);
                        hitBoundary = true;
                    }

                    //Friction from wind and from hitting walls
                    if (!hitBoundary)
                    {
                        calcBall.xVel *= BallpitMotionComp.windResistance;
                        calcBall.yVel *= BallpitMotionComp.windResistance;
                    }
                    else
                    {
                        calcBall.xVel *= .75f;
                        calcBall.yVel *= .75f;
                    }

                    //Movement
                    calcBall.position.x += calcBall.xVel;
                    calcBall.position.z += calcBall.yVel;
                }
            }
            // Starts counting skipped ticks afresh for the next step.
            this.tickIteratingNow = 1;
            this.skippedAFrame = false;
        }
    }
    /// <summary>
    /// Indexed by tickIteratingNow, 0..24. The mod constructor fills these tables.
    /// </summary>
    public static float[] preBakedAppropriateTimeToSpeedScales = new float[25];
    public static float[] preBakedAppropriateTimeToWindResistanceScales = new float[25];
    public static float[] preBakedAppropriateTimeToCollisionForceScales = new float[25];

    public override void PostDeSpawn(Map map)
    {
        base.PostDeSpawn(map);
    }

    public override void PostDraw()
    {
        base.PostDraw();
        RecreationalBallpit.InitialiseBalls(); //A game loaded paused draws before its first tick
        Vector3 drawSize = new Vector3(MyBalls.Mote_BallBlue.graphic.drawSize.x, 1f, MyBalls.Mote_BallBlue.graphic.drawSize.y);
        for (int index = 0; index < this.maxBalls; index++)
        {
            int ballIndex = index % 11; //Access index of ThingDef for that ball color
            Matrix4x4 matrix = default(Matrix4x4);
            // Uses the ball's stored position, including its fixed 5.5 height, with no rotation or
            // scaling applied.
            matrix.SetTRS(ballProperties[index].position, Rot4.North.AsQuat, Vector3.one);
            Graphics.DrawMesh(RecreationalBallpit.ballMeshes[ballIndex], matrix, RecreationalBallpit.ballMaterials[ballIndex], 0);
        }
        // Cleared after the first draw. Until then the play job driver ends play at once.
        justRespawned = false;
    }

    public float FindDistance(float xx, float yy)
    {
        // Euclidean length of the given x and y gaps.
        return Mathf.Sqrt(Mathf.Pow(xx, 2f) + Mathf.Pow(yy, 2f));
    }

    public float FindDistance(float x1, float y1, float x2, float y2)
    {
        // Euclidean distance between two 2D points.
        return Mathf.Sqrt(Mathf.Pow(Mathf.Abs(x1 - x2), 2f) + Mathf.Pow(Mathf.Abs(y1 - y2), 2f));
    }
}
