/*
 * Keeps the mod's settings in statics that every ballpit shares: ball count and the speed-up
 * toggle. ExposeData saves and loads them, then refreshes the text buffer the ball count entry box
 * edits.
 */
using UnityEngine;
using Verse;

namespace RecreationalBallpit
{
    public class RecBallpitSettings : ModSettings
    {
        // Settings values
        public static int ballAmount = 200;
        public static string ballAmountEditBuffer = "200";
        public static bool ballsSpeedUpWithTime = true;

        public override void ExposeData()
        {
            Scribe_Values.Look(ref ballAmount, "ballAmount", 200);
            Scribe_Values.Look(ref ballsSpeedUpWithTime, "ballsSpeedUpWithTime", true);
            ballAmountEditBuffer = ballAmount.ToString();
            base.ExposeData();
        }
    }
}
