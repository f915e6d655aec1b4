// Runs the mod through the stand-in host in stubs/, loading this repository's Defs/ and Textures/.
using RecreationalBallpit;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RecreationalBallpit.Tests;

public class BallpitTests
{
    static readonly Mod mod;
    readonly Map map;
    readonly BallpitMotionComp pit;

    static BallpitTests() => mod = Host.LoadMod(FindRepository(AppContext.BaseDirectory), Path.Combine(Path.GetTempPath(), "BallpitTests" + Guid.NewGuid()));

    public BallpitTests()
    {
        // A fresh manager keeps a TickRateMultiplier set by an earlier test from carrying over.
        Find.TickManager = new TickManager();
        (RecBallpitSettings.ballAmount, RecBallpitSettings.ballsSpeedUpWithTime) = (200, true);
        map = new Map(12);
        pit = SpawnPit(false);
    }

    /// <summary>
    /// Walks up the parent directories one at a time until one holds Defs; if none does,
    /// GetDirectoryName ends in null and Path.Combine throws.
    /// </summary>
    static string FindRepository(string dir) => Directory.Exists(Path.Combine(dir, "Defs")) ? dir : FindRepository(Path.GetDirectoryName(dir));

    /// <summary>
    /// respawningAfterLoad is passed straight to spawning, so a test can act as if the pit came
    /// from a save.
    /// </summary>
    BallpitMotionComp SpawnPit(bool respawningAfterLoad) =>
        GenSpawn.Spawn(ThingMaker.MakeThing(MyBalls.BuildingRecBallpit), new IntVec3(5, 0, 5), map, WipeMode.Vanish, respawningAfterLoad).TryGetComp<BallpitMotionComp>();

    static void Tick(int ticks)
    {
        for (int i = 0; i < ticks; i++)
        {
            Find.TickManager.DoSingleTick();
        }
    }

    /// <summary>
    /// Counts only the first maxBalls entries and measures on the horizontal plane, so ball height
    /// is ignored.
    /// </summary>
    int BallsNear(UnityEngine.Vector3 at, float radius) => pit.ballProperties.Take(pit.maxBalls).Count(b => GenGeo.MagnitudeHorizontal(b.position - at) < radius);

    /// <summary>
    /// A bare Mod subclass that reads the settings file back through GetSettings, apart from the
    /// loaded mod instance.
    /// </summary>
    class SettingsReader(ModContentPack content) : Mod(content);

    [Fact]
    public void LoadingBindsTheBallDefsAndGivesThePitItsComp()
    {
        Assert.All(typeof(MyBalls).GetFields(), f => Assert.Equal(f.Name, ((Def)f.GetValue(null)).defName));
        Assert.Equal(2 * BallpitMotionComp.ballRadius, MyBalls.Mote_BallRed.graphic.drawSize.x, 4);
        Assert.IsType<BallpitMotionComp>(((ThingWithComps)ThingMaker.MakeThing(MyBalls.BuildingRecBallpit)).comps.Single());
    }

    [Fact]
    public void TypingAnAmountSetsItAndScoresIt()
    {
        // The score is the pair count n(n-1)/2. For 200 that is 200*199/2 = 19,900. 2500 is scored
        // as 2000*1999/2 = 1,999,000, yet the setting itself keeps 2500 until a pit tick clamps
        // it.
        Assert.Contains("CPU requirement score for 1 ballpit: 19,900", Host.SettingsWindow(mod, "200", null));
        Assert.Contains("CPU requirement score for 1 ballpit: 1,999,000", Host.SettingsWindow(mod, "2500", null));
        Assert.Equal(2500, RecBallpitSettings.ballAmount);
        // Text that does not parse stays in the field, shown as [abc], and leaves the earlier 2500
        // unchanged.
        Assert.Contains("[abc]", Host.SettingsWindow(mod, "abc", null));
        Assert.Equal(2500, RecBallpitSettings.ballAmount);
    }

    [Fact]
    public void WrittenSettingsAreReadBack()
    {
        // The click flips the checkbox from the true set in the constructor to off.
        Assert.Contains("[ ] Balls speed up with time", Host.SettingsWindow(mod, "350", "Balls speed up with time"));
        (RecBallpitSettings.ballAmount, RecBallpitSettings.ballsSpeedUpWithTime) = (1, true);
        // The in-memory values were just overwritten, so the expected values can only come from
        // the written file.
        new SettingsReader(mod.Content).GetSettings<RecBallpitSettings>();
        Assert.Equal((350, "350", false), (RecBallpitSettings.ballAmount, RecBallpitSettings.ballAmountEditBuffer, RecBallpitSettings.ballsSpeedUpWithTime));
    }

    [Fact]
    public void SpawnPlacesTheSetAmountOfBallsInsideTheBounds()
    {
        Assert.Equal(200, pit.maxBalls);
        Assert.All(pit.ballProperties.Take(200), b => Assert.InRange(b.position.x, pit.leftBoundary, pit.rightBoundary));
        Assert.All(pit.ballProperties.Take(200), b => Assert.InRange(b.position.z, pit.bottomBoundary, pit.topBoundary));
    }

    [Fact]
    public void TicksPushBallsAwayFromTheMouseAndFromAPawnInThePit()
    {
        Pawn pawn = Host.SpawnPawn(new IntVec3(4, 0, 4));
        UI.mousePosition = new IntVec3(6, 0, 6).ToVector3Shifted();
        (int mouse, int pawnNear) = (BallsNear(UI.mousePosition, .3f), BallsNear(pawn.DrawPos, .3f));
        Tick(300);
        Assert.True(BallsNear(UI.mousePosition, .3f) < mouse && BallsNear(pawn.DrawPos, .3f) < pawnNear, $"{mouse} {pawnNear}");
    }

    [Fact]
    public void AtGameSpeedThreeBallsMoveEveryThirdTick()
    {
        Find.TickManager.TickRateMultiplier = 3f;
        // Select is lazy, so each tick happens while Assert.Equal enumerates, and each check
        // compares the position right before and after its own tick.
        var moves = Enumerable.Range(0, 6).Select(_ =>
        {
            float before = pit.ballProperties[0].position.x;
            Tick(1);
            return pit.ballProperties[0].position.x != before;
        });
        // At multiplier 3 the first ball moves only on ticks 3 and 6.
        Assert.Equal(new[] { false, false, true, false, false, true }, moves);
    }

    [Fact]
    public void AnAmountPastTheCapIsClampedInThePitAndTheSettings()
    {
        RecBallpitSettings.ballAmount = 5000;
        Tick(1);
        // One pit tick clamps both the pit's count and the shared setting to 2000, and rewrites
        // the edit buffer to match.
        Assert.Equal((2000, 2000, "2000"), (pit.maxBalls, RecBallpitSettings.ballAmount, RecBallpitSettings.ballAmountEditBuffer));
    }

    [Fact]
    public void AFrameDrawsOneMeshPerBallAcrossTheElevenMaterials()
    {
        Host.DrawFrame();
        Assert.Equal(200, UnityEngine.Graphics.drawn.Count);
        // Null material names are left out of the distinct count.
        Assert.Equal(11, UnityEngine.Graphics.drawn.Select(d => d.material?.name).Distinct().Count(name => name != null));
    }

    JobDriver Play(Pawn pawn) => pawn.jobs.StartJob(Host.GetDef<JoyGiverDef>("PlayBallpit").Worker.TryGiveJob(pawn));

    [Fact]
    public void AGivenJobPlayedToTheEndGivesJoyAThoughtAndATale()
    {
        Pawn pawn = Host.SpawnPawn(new IntVec3(1, 0, 1));
        (int sounds, int tales) = (SoundStarter.played.Count, TaleRecorder.tales.Count);
        var motes = new HashSet<Thing>();
        JobDriver driver = Play(pawn);
        for (int ticks = 0; ticks < 350; ticks++)
        {
            Tick(1);
            motes.UnionWith(map.things.OfType<MoteThrown>().Where(m => m.def.defName.StartsWith("Mote_Ball")));
        }
        Assert.Equal(JobCondition.Succeeded, driver.endedWith);
        Assert.Equal(4, SoundStarter.played.Count - sounds);
        Assert.Equal(350 * JoyUtility.JoyPerTick, pawn.joy, 4);
        Assert.InRange(motes.Count, 4, 24);
        Assert.Single(pawn.thoughts);
        Assert.Equal(new object[] { pawn, MyBalls.BuildingRecBallpit }, TaleRecorder.tales.Skip(tales).Single().args);
    }

    [Fact]
    public void APawnPastJoyMaxParticipantsIsRefused()
    {
        var pawns = Enumerable.Range(0, 5).Select(i => Host.SpawnPawn(new IntVec3(i, 0, 10))).ToList();
        Assert.All(pawns.Take(4), p => Assert.NotNull(Play(p)));
        // The job is made directly, not through the giver, so the refusal under test is StartJob's
        // reservation step; a null return means it was refused.
        Assert.Null(pawns[4].jobs.StartJob(JobMaker.MakeJob(Host.GetDef<JobDef>("PlayBallpit"), pit.parent)));
    }

    [Fact]
    public void DespawningThePitEndsThePlayEarly()
    {
        Pawn pawn = Host.SpawnPawn(new IntVec3(1, 0, 1));
        JobDriver driver = Play(pawn);
        Tick(50);
        // The job ends as Incompletable on the next tick, and the pawn still gets its single
        // thought.
        pit.parent.DeSpawn();
        Tick(1);
        Assert.Equal(JobCondition.Incompletable, driver.endedWith);
        Assert.Single(pawn.thoughts);
    }

    [Fact]
    public void APitRespawnedAfterALoadEndsThePlayAtTheFirstMark()
    {
        pit.parent.DeSpawn();
        BallpitMotionComp loaded = SpawnPit(true);
        JobDriver driver = Play(Host.SpawnPawn(new IntVec3(1, 0, 1)));
        // A pit respawned after a load ends play early: after 24 ticks the job is still running,
        // and it succeeds on tick 25.
        Tick(24);
        Assert.Equal(JobCondition.None, driver.endedWith);
        Tick(1);
        Assert.Equal(JobCondition.Succeeded, driver.endedWith);
        Assert.True(loaded.justRespawned);
    }
}
