/*
 * Holds one simulated ball's state. Its y stays at 5.5 as the draw height, and yVel moves the ball
 * along the map's z axis.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace RecreationalBallpit;

public class BallpitDynamicBallProperties
{
    public Vector3 position;
    public float xVel;
    public float yVel;
    /// <summary>
    /// Only for random generation of starting values
    /// </summary>
    public BallpitDynamicBallProperties(BallpitMotionComp motionComp)
    {
        // This reads the comp's boundaries, so PostSpawnSetup must set them before SetNewMaxBalls
        // creates any ball.
        position.x = Rand.Range(motionComp.leftBoundary, motionComp.rightBoundary);
        position.y = 5.5f;
        position.z = Rand.Range(motionComp.bottomBoundary, motionComp.topBoundary);
        xVel = Rand.Range(-.01f, .01f);
        yVel = Rand.Range(-.01f, .01f);
    }
}
