// Stand-in for the RimWorld host's part: it loads a mod folder (assemblies, defs, textures, [DefOf],
// [StaticConstructorOnStartup], the Mod subclass), shows a mod's settings window as text, draws frames
// and puts pawns on the map. Not the game's code: written from what the mod calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;

namespace Verse;

public static class Host
{
    public static string configFolder;
    public static Dictionary<(Type, string), Def> defs = new();
    public static string typed, clicked;
    public static List<string> rows = new();
    static List<Type> types;

    /// <summary>
    /// The Mod subclass is built last here, after defs are loaded, [DefOf] fields are bound and
    /// startup constructors have run; RimWorld constructs Mod subclasses before it loads any defs.
    /// </summary>
    public static Mod LoadMod(string modFolder, string settingsFolder)
    {
        configFolder = settingsFolder;
        List<Assembly> assemblies = Directory.GetFiles(Path.Combine(modFolder, "Assemblies"), "*.dll").Select(LoadAssembly).ToList();
        List<Type> modTypes = assemblies.SelectMany(a => a.GetTypes()).ToList();
        types = typeof(Def).Assembly.GetTypes().Concat(modTypes).ToList();
        List<XElement> all = Directory.GetFiles(Path.Combine(modFolder, "Defs"), "*.xml", SearchOption.AllDirectories).SelectMany(f => XElement.Load(f).Elements()).ToList();
        var elements = all.Where(e => (string)e.Attribute("Abstract") != "True").Select(e => Inherit(e, all))
            .Select(e => (element: e, def: (Def)Activator.CreateInstance(TypeNamed(e.Name.LocalName)))).ToList();
        defs = elements.ToDictionary(d => (d.def.GetType(), d.def.defName = d.element.Element("defName").Value), d => d.def);
        foreach (var (element, def) in elements)
        {
            Fill(def, element);
            if (def is ThingDef { graphicData: { } data } thingDef)
            {
                string texture = Path.Combine(modFolder, "Textures", data.texPath + ".png");
                // A missing texture throws here; RimWorld logs an error and shows a placeholder
                // texture instead.
                if (!File.Exists(texture))
                {
                    throw new FileNotFoundException($"{def.defName}: no texture {texture}");
                }
                thingDef.graphic = new Graphic { drawSize = data.drawSize, MatSingle = new Material { name = data.texPath } };
            }
        }
        foreach (Type defOf in modTypes.Where(t => t.IsDefined(typeof(DefOf), false)))
        {
            foreach (FieldInfo field in defOf.GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // A [DefOf] field with no matching def throws here, while RimWorld logs an error
                // and leaves the field null.
                field.SetValue(null, defs.TryGetValue((field.FieldType, field.Name), out Def def) ? def : throw new InvalidOperationException($"{defOf.Name}.{field.Name}: no def of that name"));
            }
        }
        foreach (Type startup in modTypes.Where(t => t.IsDefined(typeof(StaticConstructorOnStartup), false)))
        {
            RuntimeHelpers.RunClassConstructor(startup.TypeHandle);
        }
        Type modClass = modTypes.Single(t => t.IsSubclassOf(typeof(Mod)));
        return (Mod)Activator.CreateInstance(modClass, new ModContentPack { RootDir = modFolder });
    }

    // A mod assembly that the host program already references is used as it is, so both see one copy.
    static Assembly LoadAssembly(string path)
    {
        try
        {
            return Assembly.Load(AssemblyName.GetAssemblyName(path));
        }
        catch (FileNotFoundException)
        {
            return Assembly.LoadFrom(path);
        }
    }

    // ParentName="X" takes the fields of the def Name="X" that the element does not set itself.
    static XElement Inherit(XElement e, List<XElement> all) =>
        e.Attribute("ParentName") is { } parent ? Merge(Inherit(all.Single(p => (string)p.Attribute("Name") == parent.Value), all), e) : e;

    /// <summary>
    /// A child list replaces the parent's list here: its li items win by name and the parent's li
    /// items are dropped. RimWorld appends child list items to the inherited ones.
    /// </summary>
    static XElement Merge(XElement parent, XElement child) => new(child.Name,
        parent.Elements().Where(p => child.Element(p.Name) == null),
        child.Elements().Select(c => parent.Element(c.Name) is { HasElements: true } p && c.HasElements ? Merge(p, c) : c));

    static Type TypeNamed(string name) => types.FirstOrDefault(t => t.FullName == name || t.Name == name) ?? throw new InvalidOperationException($"no type {name}");

    static void Fill(object target, XElement element)
    {
        foreach (XElement child in element.Elements())
        {
            FieldInfo field = target.GetType().GetField(child.Name.LocalName);
            // An XML element that matches no field is skipped silently; RimWorld reports it as an
            // XML error.
            field?.SetValue(target, Parse(field.FieldType, child));
        }
    }

    static object Parse(Type type, XElement e)
    {
        if (type == typeof(Type))
        {
            return TypeNamed(e.Value);
        }
        if (typeof(Def).IsAssignableFrom(type))
        {
            return defs.TryGetValue((type, e.Value), out Def def) ? def : throw new InvalidOperationException($"no def {e.Value}");
        }
        if (type.IsEnum)
        {
            return Enum.Parse(type, e.Value);
        }
        if (type == typeof(string) || type.IsPrimitive)
        {
            return Convert.ChangeType(e.Value, type, CultureInfo.InvariantCulture);
        }
        object result = Activator.CreateInstance(type);
        if (result is IList list)
        {
            foreach (XElement li in e.Elements("li"))
            {
                list.Add(Parse(type.GetGenericArguments()[0], li));
            }
        }
        else if (type.IsValueType)
        {
            // "(a, b)" sets the struct's fields in order.
            string[] values = e.Value.Trim('(', ')', ' ').Split(',');
            FieldInfo[] fields = type.GetFields();
            for (int i = 0; i < values.Length; i++)
            {
                fields[i].SetValue(result, Convert.ChangeType(values[i].Trim(), fields[i].FieldType, CultureInfo.InvariantCulture));
            }
        }
        else
        {
            Fill(result, e);
        }
        return result;
    }

    public static T GetDef<T>(string defName) where T : Def => (T)defs[(typeof(T), defName)];

    // Opens the mod's settings window with what the host types into its entry field and the label it
    // clicks, returns the rows shown, and closes it, which writes the settings.
    public static List<string> SettingsWindow(Mod mod, string typedText, string clickedLabel)
    {
        (typed, clicked) = (typedText, clickedLabel);
        mod.DoSettingsWindowContents(new Rect { width = 600f, height = 700f });
        (typed, clicked) = (null, null);
        mod.WriteSettings();
        return rows.ToList();
    }

    public static void DrawFrame()
    {
        Graphics.drawn.Clear();
        foreach (ThingWithComps thing in Find.CurrentMap.things.OfType<ThingWithComps>())
        {
            thing.comps.ForEach(c => c.PostDraw());
        }
    }

    public static Pawn SpawnPawn(IntVec3 cell)
    {
        var pawnDef = new ThingDef { defName = "Human", thingClass = typeof(Pawn), tickerType = TickerType.Normal };
        return (Pawn)GenSpawn.Spawn(ThingMaker.MakeThing(pawnDef), cell, Find.CurrentMap);
    }
}
