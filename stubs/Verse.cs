// Stand-in for RimWorld's Verse namespace so the mod builds and runs here: only the members the mod
// or the host's part (Host.cs) call, each doing the plain real work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Verse.AI;

namespace Verse;

[AttributeUsage(AttributeTargets.Class)]
public class StaticConstructorOnStartup : Attribute
{
}

public class ModContentPack
{
    public string RootDir;
    public string FolderName => Path.GetFileName(Path.GetFullPath(RootDir).TrimEnd('/', '\\'));
}

public abstract class ModSettings
{
    public virtual void ExposeData()
    {
    }
}

public abstract class Mod
{
    ModSettings modSettings;
    string settingsFile;
    public ModContentPack Content;

    public Mod(ModContentPack content) => Content = content;

    public T GetSettings<T>() where T : ModSettings, new()
    {
        if (modSettings == null)
        {
            modSettings = new T();
            settingsFile = Path.Combine(Host.configFolder, $"Mod_{Content.FolderName}_{typeof(T).Name}.xml");
            if (File.Exists(settingsFile))
            {
                Scribe.Run(LoadSaveMode.LoadingVars, XElement.Load(settingsFile).Element("ModSettings"), modSettings);
            }
        }
        return (T)modSettings;
    }

    public void WriteSettings()
    {
        var node = new XElement("ModSettings");
        Scribe.Run(LoadSaveMode.Saving, node, modSettings);
        Directory.CreateDirectory(Host.configFolder);
        new XElement("SettingsBlock", node).Save(settingsFile);
    }

    public virtual void DoSettingsWindowContents(Rect inRect)
    {
    }

    public virtual string SettingsCategory() => "";
}

public enum LoadSaveMode
{
    Inactive,
    Saving,
    LoadingVars
}

public static class Scribe
{
    public static LoadSaveMode mode;
    public static XElement node;

    public static void Run(LoadSaveMode mode, XElement node, ModSettings settings)
    {
        (Scribe.mode, Scribe.node) = (mode, node);
        settings.ExposeData();
        Scribe.mode = LoadSaveMode.Inactive;
    }
}

public static class Scribe_Values
{
    public static void Look<T>(ref T value, string label, T defaultValue = default)
    {
        if (Scribe.mode == LoadSaveMode.Saving)
        {
            // Every value is written here, even one equal to defaultValue; RimWorld's
            // Scribe_Values skips such values when saving unless it is forced to save them.
            Scribe.node.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
        }
        else if (Scribe.mode == LoadSaveMode.LoadingVars)
        {
            XElement e = Scribe.node?.Element(label);
            value = e == null ? defaultValue : (T)Convert.ChangeType(e.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

// Each row is a line of text in Host.rows; the host's typing and clicking come from Host.typed and Host.clicked.
public class Listing_Standard
{
    public void Begin(Rect rect) => Host.rows.Clear();

    public void Label(string label) => Host.rows.Add(label);

    public void IntEntry(ref int value, ref string editBuffer, int multiplier = 1)
    {
        if (Host.typed != null)
        {
            editBuffer = Host.typed;
            // Text with a non-digit, such as "-5" or "abc", still goes into the buffer and is
            // shown while the value stays unchanged, and the multiplier is ignored, so no plus or
            // minus buttons are drawn. RimWorld's numeric field keeps such text out of its buffer.
            if (editBuffer.All(char.IsDigit) && int.TryParse(editBuffer, out int typedValue))
            {
                value = typedValue;
            }
        }
        Host.rows.Add($"[{editBuffer}]");
    }

    public void CheckboxLabeled(string label, ref bool checkOn, string tooltip = null)
    {
        if (Host.clicked == label)
        {
            checkOn = !checkOn;
        }
        Host.rows.Add($"[{(checkOn ? "X" : " ")}] {label}");
    }

    public void End()
    {
    }
}

public class Def
{
    public string defName;
}

public enum TickerType
{
    Never,
    Normal
}

public class CompProperties
{
    public Type compClass;
}

public class GraphicData
{
    public string texPath;
    public Vector2 drawSize = new() { x = 1f, y = 1f };
}

public class Graphic
{
    public Vector2 drawSize;
    public Material MatSingle;
    Mesh mesh;

    public Mesh MeshAt(Rot4 rot) => mesh ??= new Mesh { size = drawSize };
}

public class ThingDef : Def
{
    public Type thingClass = typeof(Thing);
    public GraphicData graphicData;
    public Graphic graphic;
    public IntVec2 size = new() { x = 1, z = 1 };
    public TickerType tickerType;
    public List<CompProperties> comps = new();
}

public class SoundDef : Def
{
}

public struct Rot4
{
    public static Rot4 North => default;
    public Quaternion AsQuat => default;
}

public struct IntVec2
{
    public int x, z;
}

public struct IntVec3
{
    public int x, y, z;
    public IntVec3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }
    public Vector3 ToVector3Shifted() => new Vector3(x + .5f, y, z + .5f);
}

public struct CellRect
{
    public int minX, minZ, width, height;
    public IntVec3 CenterCell => new IntVec3(minX + width / 2, 0, minZ + height / 2);
    public IntVec3 RandomCell => new IntVec3(Rand.Range(minX, minX + width), 0, Rand.Range(minZ, minZ + height));
}

public struct TargetInfo
{
    public IntVec3 Cell;
    public Map Map;
    public TargetInfo(IntVec3 cell, Map map, bool allowNullMap = false) { Cell = cell; Map = map; }
}

public class Thing
{
    public ThingDef def;
    public IntVec3 Position;
    public Map Map;
    public bool Spawned;
    public virtual Vector3 DrawPos => Position.ToVector3Shifted();
    public Graphic Graphic => def.graphic;

    public CellRect OccupiedRect() => new CellRect { minX = Position.x - (def.size.x - 1) / 2, minZ = Position.z - (def.size.z - 1) / 2, width = def.size.x, height = def.size.z };

    public T TryGetComp<T>() where T : ThingComp => (this as ThingWithComps)?.comps.OfType<T>().FirstOrDefault();

    public virtual void SpawnSetup(Map map, bool respawningAfterLoad)
    {
    }

    public virtual void Tick()
    {
    }

    public virtual void DeSpawn()
    {
        Map.things.Remove(this);
        Map = null;
        Spawned = false;
    }
}

public class ThingWithComps : Thing
{
    public List<ThingComp> comps = new();

    public override void SpawnSetup(Map map, bool respawningAfterLoad) => comps.ForEach(c => c.PostSpawnSetup(respawningAfterLoad));

    public override void Tick() => comps.ForEach(c => c.CompTick());

    public override void DeSpawn()
    {
        Map map = Map;
        base.DeSpawn();
        comps.ForEach(c => c.PostDeSpawn(map));
    }
}

public abstract class ThingComp
{
    public ThingWithComps parent;

    public virtual void PostSpawnSetup(bool respawningAfterLoad)
    {
    }

    public virtual void CompTick()
    {
    }

    public virtual void PostDeSpawn(Map map)
    {
    }

    public virtual void PostDraw()
    {
    }
}

public class Pawn : ThingWithComps
{
    public Pawn_JobTracker jobs;
    public float joy;
    public List<string> thoughts = new();

    public Pawn() => jobs = new Pawn_JobTracker { pawn = this };

    public override void Tick()
    {
        base.Tick();
        jobs.curDriver?.DriverTick();
    }

    public bool CanReserve(Thing target, int maxPawns) => Map.reservations.Where(r => r.target == target && r.claimant != this).Select(r => r.claimant).Distinct().Count() < maxPawns;

    public bool Reserve(LocalTargetInfo target, Job job, int maxPawns = 1, int stackCount = -1, Def layer = null, bool errorOnFailed = true)
    {
        if (!CanReserve(target.Thing, maxPawns))
        {
            return false;
        }
        Map.reservations.Add((target.Thing, this, job));
        return true;
    }
}

public class MoteThrown : Thing
{
    public float Scale, rotationRate, airTimeLeft;
    public Vector3 exactPosition, velocity;
    public override Vector3 DrawPos => exactPosition;

    public void SetVelocity(float angle, float speed) => velocity = new Vector3(Mathf.Sin(angle * (float)Math.PI / 180f) * speed, 0f, Mathf.Cos(angle * (float)Math.PI / 180f) * speed);

    public override void SpawnSetup(Map map, bool respawningAfterLoad) => map.moteCounter.count++;

    public override void DeSpawn()
    {
        Map.moteCounter.count--;
        base.DeSpawn();
    }

    // One tick is 1/60 of a second of air time.
    public override void Tick()
    {
        exactPosition = new Vector3(exactPosition.x + velocity.x / 60f, exactPosition.y, exactPosition.z + velocity.z / 60f);
        // When its air time runs out, the mote is removed at once. In RimWorld a thrown mote stops
        // moving at that point and lasts as long as its def's timings allow.
        if ((airTimeLeft -= 1f / 60f) <= 0f)
        {
            DeSpawn();
        }
    }
}

public class MapPawns
{
    public List<Pawn> AllPawns = new();
}

public class MoteCounter
{
    public int count;
    public bool Saturated => count > 250;
}

public class Map
{
    public int size;
    public List<Thing> things = new();
    public MapPawns mapPawns = new();
    public MoteCounter moteCounter = new();
    public List<(Thing target, Pawn claimant, Job job)> reservations = new();

    // The host runs one map at a time: a new map is the current one.
    public Map(int size)
    {
        this.size = size;
        Find.CurrentMap = this;
    }
}

public static class Rand
{
    static readonly System.Random random = new();
    public static float Range(float min, float max) => min + (float)random.NextDouble() * (max - min);
    public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
}

public class TickManager
{
    /// <summary>
    /// This is a plain field that the host sets; in RimWorld it is read-only and worked out from
    /// the chosen time speed.
    /// </summary>
    public float TickRateMultiplier = 1f;
    public int TicksGame;

    public void DoSingleTick()
    {
        TicksGame++;
        foreach (Thing thing in Find.CurrentMap.things.Where(t => t.def.tickerType == TickerType.Normal).ToList())
        {
            if (thing.Spawned)
            {
                thing.Tick();
            }
        }
    }
}

public static class Find
{
    public static TickManager TickManager = new();
    public static Map CurrentMap;
}

public static class UI
{
    public static Vector3 mousePosition;
    /// <summary>
    /// It returns whatever the host stored; RimWorld works the position out from the camera and the
    /// real mouse.
    /// </summary>
    public static Vector3 MouseMapPosition() => mousePosition;
}

public enum WipeMode
{
    Vanish
}

public static class ThingMaker
{
    public static Thing MakeThing(ThingDef def)
    {
        var thing = (Thing)Activator.CreateInstance(def.thingClass);
        thing.def = def;
        if (thing is ThingWithComps withComps)
        {
            foreach (CompProperties props in def.comps)
            {
                // The comp is given no CompProperties; RimWorld also calls the comp's Initialize
                // with its props.
                var comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = withComps;
                withComps.comps.Add(comp);
            }
        }
        return thing;
    }
}

public static class GenSpawn
{
    public static Thing Spawn(Thing thing, IntVec3 cell, Map map, WipeMode wipeMode = WipeMode.Vanish, bool respawningAfterLoad = false)
    {
        (thing.Position, thing.Map, thing.Spawned) = (cell, map, true);
        map.things.Add(thing);
        if (thing is Pawn pawn)
        {
            map.mapPawns.AllPawns.Add(pawn);
        }
        thing.SpawnSetup(map, respawningAfterLoad);
        return thing;
    }
}

public static class GenView
{
    /// <summary>
    /// Only the map bounds are checked; RimWorld also requires that the cell be on the current map
    /// and within the camera's view.
    /// </summary>
    public static bool ShouldSpawnMotesAt(IntVec3 cell, Map map) => cell.x >= 0 && cell.z >= 0 && cell.x < map.size && cell.z < map.size;
}

public static class Vector3Utility
{
    // Degrees clockwise from north (+z), as MoteThrown.SetVelocity takes them.
    public static float AngleFlat(Vector3 v) => (float)(Math.Atan2(v.x, v.z) * 180.0 / Math.PI);
}

public static class GenGeo
{
    public static float MagnitudeHorizontal(Vector3 v) => Mathf.Sqrt(v.x * v.x + v.z * v.z);
}
