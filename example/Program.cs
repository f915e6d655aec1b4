// Plays the RimWorld host's part through the stand-in in stubs/: run from the repository root as
//   dotnet run --project example -- [text typed into the ball amount field] [game speed] [click]
// ("click" clicks the speed-up checkbox). It loads this mod folder, opens the mod's settings window,
// runs a ball pit on a small map, then has colonists play in it, printing what came back.
using System.Globalization;
using RecreationalBallpit;
using RimWorld;
using Verse;
using Verse.AI;
using Verse.Sound;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
string configFolder = Path.Combine(Path.GetTempPath(), "RecreationalBallpitConfig");
Directory.CreateDirectory(configFolder);
Mod mod = Host.LoadMod(".", configFolder);
string settingsFile = Directory.GetFiles(configFolder, "Mod_*_RecBallpitSettings.xml").FirstOrDefault();
Console.WriteLine($"Settings file: {settingsFile ?? $"none yet in {configFolder}"}");
if (settingsFile != null)
{
    Console.WriteLine(File.ReadAllText(settingsFile));
}
Console.WriteLine($"Loaded: ballAmount = {RecBallpitSettings.ballAmount}, ballsSpeedUpWithTime = {RecBallpitSettings.ballsSpeedUpWithTime}");

string typed = args.ElementAtOrDefault(0);
bool click = args.Contains("click");
Console.WriteLine($"\nMod settings: {mod.SettingsCategory()}; typing {(typed == null ? "nothing" : $"\"{typed}\"")} into the ball amount field{(click ? ", clicking the speed-up checkbox" : "")}");
foreach (string row in Host.SettingsWindow(mod, typed, click ? "Balls speed up with time" : null))
{
    Console.WriteLine($"  | {row}");
}
Console.WriteLine($"Window closed, settings written: ballAmount = {RecBallpitSettings.ballAmount}, ballsSpeedUpWithTime = {RecBallpitSettings.ballsSpeedUpWithTime}");

// The ball pit on a 12x12 map: a pawn stands in one of its cells, the mouse is over another.
float gameSpeed = args.Length > 1 && float.TryParse(args[1], out float speed) ? speed : 1f;
var map = new Map(12);
Find.TickManager.TickRateMultiplier = gameSpeed;
var pit = (ThingWithComps)GenSpawn.Spawn(ThingMaker.MakeThing(MyBalls.BuildingRecBallpit), new IntVec3(5, 0, 5), map);
var motion = pit.TryGetComp<BallpitMotionComp>();
Pawn standing = Host.SpawnPawn(new IntVec3(4, 0, 4));
UI.mousePosition = new IntVec3(6, 0, 6).ToVector3Shifted();
float mouseRadius = .3f + BallpitMotionComp.ballRadius;
var balls = motion.ballProperties.Take(motion.maxBalls).ToList();
var start = balls.Select(b => b.position).ToList();
int Near(UnityEngine.Vector3 at, float radius) => balls.Count(b => GenGeo.MagnitudeHorizontal(b.position - at) < radius);
bool inside = balls.All(b => b.position.x >= motion.leftBoundary && b.position.x <= motion.rightBoundary && b.position.z >= motion.bottomBoundary && b.position.z <= motion.topBoundary);
Console.WriteLine($"\nBall pit spawned at {pit.Position.x},{pit.Position.z}: {motion.maxBalls} balls (settings now say {RecBallpitSettings.ballAmount}), all inside the bounds: {inside}");
Console.WriteLine($"Before: {Near(UI.mousePosition, mouseRadius)} balls within the mouse's radius, {Near(standing.DrawPos, motion.pawnInBallpitSize)} within the pawn's");
const int pitTicks = 300;
for (int i = 0; i < pitTicks; i++)
{
    Find.TickManager.DoSingleTick();
}
double moved = balls.Select((b, i) => (double)GenGeo.MagnitudeHorizontal(b.position - start[i])).DefaultIfEmpty().Average();
Console.WriteLine($"After {pitTicks} ticks at game speed {gameSpeed}: {Near(UI.mousePosition, mouseRadius)} within the mouse's radius, {Near(standing.DrawPos, motion.pawnInBallpitSize)} within the pawn's; balls moved {moved:0.000} cells on average");
Host.DrawFrame();
Console.WriteLine($"A frame drew {UnityEngine.Graphics.drawn.Count} meshes: {string.Join(", ", UnityEngine.Graphics.drawn.GroupBy(d => d.material.name.Replace("Things/Mote/", "")).Select(g => $"{g.Key} {g.Count()}"))}");

// A colonist outside the pit looks for recreation and plays the job it gets to the end.
var giver = Host.GetDef<JoyGiverDef>("PlayBallpit").Worker;
Pawn player = Host.SpawnPawn(new IntVec3(1, 0, 1));
player.joy = .2f;
Job job = giver.TryGiveJob(player);
Console.WriteLine($"\nPawn at 1,1 asks for recreation: job {job.def.defName} on {job.targetA.Thing.def.defName}; during a gathering: {giver.TryGiveJobInGatheringArea(player)?.def.defName ?? "none"}");
JobDriver driver = player.jobs.StartJob(job);
var motes = new List<string>();
var seen = new HashSet<Thing>();
int playTicks = 0;
while (driver.endedWith == JobCondition.None)
{
    Find.TickManager.DoSingleTick();
    playTicks++;
    motes.AddRange(map.things.OfType<MoteThrown>().Where(seen.Add).Select(m => m.def.defName.Replace("Mote_Ball", "")));
}
Console.WriteLine($"The job ended {driver.endedWith} after {playTicks} ticks, the pawn in the pit at {player.Position.x},{player.Position.z}");
Console.WriteLine($"Sounds: {string.Join(", ", SoundStarter.played.Select(s => $"{s.sound.defName} at {s.where.Cell.x},{s.where.Cell.z}"))}");
Console.WriteLine($"Ball motes thrown: {motes.Count} ({string.Join(", ", motes)})");
Console.WriteLine($"Joy: 0.20 -> {player.joy:0.000}; thoughts: {string.Join(", ", player.thoughts)}");
Console.WriteLine($"Tales: {string.Join("; ", TaleRecorder.tales.Select(t => $"{t.tale} ({string.Join(", ", t.args.Select(a => a is Def d ? d.defName : a is Pawn ? (a == player ? "the pawn" : "another pawn") : a))})"))}");

// More colonists than joyMaxParticipants ask for the pit at once.
Console.WriteLine($"\n{job.def.joyMaxParticipants + 1} pawns ask for the pit (joyMaxParticipants {job.def.joyMaxParticipants}):");
for (int i = 0; i <= job.def.joyMaxParticipants; i++)
{
    Pawn asking = Host.SpawnPawn(new IntVec3(i, 0, 10));
    Job given = giver.TryGiveJob(asking);
    string answer = given == null ? "the giver found no pit it can reserve" : "the giver gave the job";
    bool started = asking.jobs.StartJob(given ?? JobMaker.MakeJob(job.def, pit)) != null;
    Console.WriteLine($"  pawn {i + 1}: {answer}; the job {(started ? "started" : "was refused: TryMakePreToilReservations failed")}");
}
