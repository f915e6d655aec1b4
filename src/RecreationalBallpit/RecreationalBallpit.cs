/*
 * Serves as the mod's entry point. The constructor loads settings and fills the motion comp's
 * prebaked step tables and the CPU score table. InitialiseBalls builds the colour list and the
 * shared meshes and materials the first time CompTick or PostDraw calls it. The settings window
 * edits the ball count and speed-up toggle and shows the pair-check score.
 */
using System;
using System.Linq;
using UnityEngine;
using Verse;

namespace RecreationalBallpit;

[StaticConstructorOnStartup]
public class RecreationalBallpit : Mod
{
    RecBallpitSettings settings;

    public RecreationalBallpit(ModContentPack content)
        : base(content)
    {
        this.settings = GetSettings<RecBallpitSettings>();

        // Populate preBaked modifier tables so I don't have to use roots every frame
        BallpitMotionComp.preBakedAppropriateTimeToSpeedScales[0] = 1f;
        BallpitMotionComp.preBakedAppropriateTimeToWindResistanceScales[0] = BallpitMotionComp.windResistance;
        BallpitMotionComp.preBakedAppropriateTimeToCollisionForceScales[0] = 1.5f;

        // y trails x by one, so each entry builds on the one before.
        for (int x = 1, y = 0; x < 25; x++, y++)
        {
            if (x < 7)
            {
                BallpitMotionComp.preBakedAppropriateTimeToCollisionForceScales[x] = BallpitMotionComp.preBakedAppropriateTimeToCollisionForceScales[y] + .3f;
                BallpitMotionComp.preBakedAppropriateTimeToSpeedScales[x] = BallpitMotionComp.preBakedAppropriateTimeToSpeedScales[y] + .3f;
                BallpitMotionComp.preBakedAppropriateTimeToWindResistanceScales[x] = BallpitMotionComp.preBakedAppropriateTimeToWindResistanceScales[y] * BallpitMotionComp.windResistance;
            }
            else
            {
                BallpitMotionComp.preBakedAppropriateTimeToCollisionForceScales[x] = BallpitMotionComp.preBakedAppropriateTimeToCollisionForceScales[y] + .1f;
                BallpitMotionComp.preBakedAppropriateTimeToSpeedScales[x] = BallpitMotionComp.preBakedAppropriateTimeToSpeedScales[y] + .1f;
                BallpitMotionComp.preBakedAppropriateTimeToWindResistanceScales[x] = BallpitMotionComp.preBakedAppropriateTimeToWindResistanceScales[y] * BallpitMotionComp.windResistance;
            }
        }

        // Entry n sums (n - j) for j from 1 to n-1, which equals n(n-1)/2, the pair checks per
        // step. For 4 balls: 3+2+1=6. For 2000 balls: 1,999,000.
        for (int ballCount = 0; ballCount < BallpitMotionComp.hardCap + 1; ballCount++)
        {
            for (int i = 0; i < ballCount - 1; i++)
            {
                int j = i + 1;
                preBakedBallOnBallInteractionCPURequirementScores[ballCount] += ballCount - j;
            }
        }
    }
    public static int[] preBakedBallOnBallInteractionCPURequirementScores = new int[BallpitMotionComp.hardCap + 1];
    public static string GetCPURequirementScore(int ballAmount)
    {
        // Expects a non-negative count; only the top is clamped.
        ballAmount = Math.Min(ballAmount, BallpitMotionComp.hardCap);
        cpuReqScore = preBakedBallOnBallInteractionCPURequirementScores[ballAmount];
        //Interpolating and counting threesies in a textsies
        string cpuReqScoreFormatted = cpuReqScore.ToString();
        string cpuReqScoreFixed = "";
        // Adds commas from the right in groups of three: "1999000" gives "000", then "999,000",
        // then "1,999,000".
        for (int j = cpuReqScoreFormatted.Length; j >= 0; j-=3) 
        {
            if (j < 3)
            {
                cpuReqScoreFixed = cpuReqScoreFormatted.Substring(0, j) + cpuReqScoreFixed;
            }
            else
            {
                cpuReqScoreFixed = cpuReqScoreFormatted.Substring(j - 3, 3) + cpuReqScoreFixed;
                if(j > 3)
                {
                    cpuReqScoreFixed = "," + cpuReqScoreFixed;
                }
            }
        }
        return cpuReqScoreFixed;
    }
    /// <summary>
    /// Holds the last score looked up.
    /// </summary>
    public static int cpuReqScore = 0;

    public static ThingDef[] ballList;
    /// <summary>
    /// Instances made only so their Graphic yields a material and a north-facing mesh for direct
    /// drawing.
    /// </summary>
    public static Thing[] ballDummies = new Thing[11]; //Used for generating meshes and materials instead of being thrown into games
    public static Mesh[] ballMeshes = new Mesh[11];
    public static Material[] ballMaterials = new Material[11];
    /// <summary>
    /// Guard so the colour list and meshes are built once per session.
    /// </summary>
    private static bool initialised = false;
    public static void InitialiseBalls()
    {
        if (!initialised)
        {
            initialised = true;
            // Indices here are shared by BallFromNumber, the drawn meshes and the thrown motes, so
            // index n is the same colour everywhere.
            ballList = new ThingDef[11]
            {
            MyBalls.Mote_BallBlue,
            MyBalls.Mote_BallCyan,
            MyBalls.Mote_BallDark,
            MyBalls.Mote_BallGreen,
            MyBalls.Mote_BallMagenta,
            MyBalls.Mote_BallOrange,
            MyBalls.Mote_BallPink,
            MyBalls.Mote_BallPurple,
            MyBalls.Mote_BallRed,
            MyBalls.Mote_BallWhite,
            MyBalls.Mote_BallYellow
            };

            for (int i = 0; i < 11; i++)
            {
                ballDummies[i] = ThingMaker.MakeThing(BallFromNumber(i));
                ballMaterials[i] = ballDummies[i].Graphic.MatSingle;
                ballMeshes[i] = ballDummies[i].Graphic.MeshAt(Rot4.North);
            }
        }
    }
    /// <summary>
    /// Wraps by 11. It needs InitialiseBalls to have run, since ballList starts unset.
    /// </summary>
    public static ThingDef BallFromNumber(int num)
    {
        return ballList[num % 11];
    }

    public override void DoSettingsWindowContents(Rect inRect)
    {
        Listing_Standard listingStandard = new Listing_Standard();
        listingStandard.Begin(inRect);

        listingStandard.Label("Amount of balls per ball pit. Higher amounts will impact performance. More ball pits in the world will also add to this. " +
            "This value effectively caps out at 2,000 but I wouldn't recommend setting this over a few hundred.");
        // Out-of-range entries are clamped by the next CompTick through SetNewMaxBalls, which
        // writes the clamped value back here.
        listingStandard.IntEntry(ref RecBallpitSettings.ballAmount, ref RecBallpitSettings.ballAmountEditBuffer, 1);
        listingStandard.Label("");
        listingStandard.CheckboxLabeled("Balls speed up with time", ref RecBallpitSettings.ballsSpeedUpWithTime, "Makes balls travel faster with higher game speed. Balls still stop while paused regardless. This should have little impact on performance toggled on or off.");
        listingStandard.Label("");
        listingStandard.Label("");
        listingStandard.Label("");

        listingStandard.Label("CPU requirement score for 1 ballpit: " + GetCPURequirementScore(RecBallpitSettings.ballAmount));
        listingStandard.Label("You can use this score to determine how much your computer can process and how high you should have the ball amount set. " +
            "The score won't mean much until you notice the difference in performance between different settings and correlate that with the CPU score.");
        listingStandard.Label("*This value only reflects the compounding effect of adding more balls to the pit. (1 more ball = 1 more calculation required per ball before that)");
        listingStandard.End();
        base.DoSettingsWindowContents(inRect);
    }

    public override string SettingsCategory()
    {
        // Heading shown for this mod in the settings list.
        return "RecreationalBallpit";
    }
}
