/*
 * Stand-in for the game, not the game: its start (mod folders, defs, [DefOf], Mod classes with
 * their settings files, start-up classes) and a settings listing that draws nothing.
 */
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

public class ModContentPack
{
    public readonly string RootDir;
    public readonly string PackageId;
    public readonly List<Assembly> assemblies = new();

    public ModContentPack(string rootDir)
    {
        RootDir = rootDir;
        string about = Path.Combine(rootDir, "About", "About.xml");
        PackageId = File.Exists(about) ? XElement.Load(about).Element("packageId")?.Value : Path.GetFileName(rootDir);
    }
}

public static class ModsConfig
{
    public static bool IsActive(string packageId) =>
        PlayDataLoader.mods.Any(mod => string.Equals(mod.PackageId, packageId, StringComparison.OrdinalIgnoreCase));
}

public static class GenFilePaths
{
    /// <summary>
    /// Here this is a settable field defaulting to a Config folder beside the program. In the game
    /// it is a read-only property under the save data folder.
    /// </summary>
    public static string ConfigFolderPath = Path.Combine(AppContext.BaseDirectory, "Config");
}

public abstract class ModSettings
{
    public Mod Mod;

    public virtual void ExposeData() { }
}

public enum LoadSaveMode { Inactive, Saving, LoadingVars }

public static class Scribe
{
    public static LoadSaveMode mode;
    internal static XElement curNode;

    internal static void Expose(ModSettings settings, LoadSaveMode newMode, XElement node)
    {
        mode = newMode;
        curNode = node;
        settings.ExposeData();
        mode = LoadSaveMode.Inactive;
    }
}

public static class Scribe_Values
{
    /// <summary>
    /// When saving, this writes every value, even one equal to defaultValue, and has no forceSave
    /// parameter. The game's Look skips saving a value equal to its default unless forced.
    /// </summary>
    public static void Look<T>(ref T value, string label, T defaultValue = default)
    {
        if (Scribe.mode == LoadSaveMode.Saving)
        {
            Scribe.curNode.Add(new XElement(label, Convert.ToString(value, CultureInfo.InvariantCulture)));
        }
        else if (Scribe.mode == LoadSaveMode.LoadingVars)
        {
            XElement saved = Scribe.curNode.Element(label);
            value = saved == null ? defaultValue : (T)Convert.ChangeType(saved.Value, typeof(T), CultureInfo.InvariantCulture);
        }
    }
}

public abstract class Mod
{
    private ModSettings modSettings;

    protected Mod(ModContentPack content) => Content = content;

    public ModContentPack Content { get; }

    private string SettingsPath => Path.Combine(GenFilePaths.ConfigFolderPath, $"Mod_{Content.PackageId}_{GetType().Name}.xml");

    public T GetSettings<T>() where T : ModSettings, new()
    {
        if (modSettings == null)
        {
            modSettings = new T { Mod = this };
            if (File.Exists(SettingsPath))
            {
                Scribe.Expose(modSettings, LoadSaveMode.LoadingVars, XElement.Load(SettingsPath));
            }
        }
        return (T)modSettings;
    }

    public virtual void WriteSettings()
    {
        if (modSettings == null)
        {
            return;
        }
        var root = new XElement("SettingsBlock");
        Scribe.Expose(modSettings, LoadSaveMode.Saving, root);
        Directory.CreateDirectory(GenFilePaths.ConfigFolderPath);
        root.Save(SettingsPath);
    }

    public virtual string SettingsCategory() => "";

    public virtual void DoSettingsWindowContents(Rect inRect) { }
}

public class Listing_Standard
{
    /// <summary>What the user drags each slider to, by the slider's number in the window.</summary>
    public static readonly Dictionary<int, float> UserInput = new();
    public static readonly List<string> Drawn = new();
    private int sliders;

    public void Begin(Rect rect) => Drawn.Clear();

    public void Label(string label) => Drawn.Add(label);

    /// <summary>
    /// Nothing is drawn. Begin clears Drawn and Label only records text. Slider takes the value
    /// from UserInput at the slider's position, counted from 0 per listing, else keeps val, and
    /// clamps it to min and max. Example: UserInput[2] = 90 on the third slider of 0 to 100 gives
    /// 90. The game's slider takes its value from the mouse.
    /// </summary>
    public float Slider(float val, float min, float max) => Math.Clamp(UserInput.GetValueOrDefault(sliders++, val), min, max);

    public void End() { }
}

public static class PlayDataLoader
{
    internal static readonly List<Def> defs = new();
    internal static List<ModContentPack> mods = new();
    private static readonly List<Action> crossReferences = new();
    private static string[] loadedFolders;

    private static IEnumerable<Type> AllTypes =>
        mods.SelectMany(mod => mod.assemblies).Prepend(typeof(Def).Assembly).Distinct().SelectMany(assembly => assembly.GetTypes());

    /// <summary>
    /// Starts the game with these mod folders. A later start in the same process must name the
    /// same folders: it keeps the loaded assemblies, defs and start-up classes and only creates
    /// the Mod classes anew, which read their settings again.
    /// </summary>
    public static List<Mod> LoadAllPlayData(params string[] modFolders)
    {
        modFolders = modFolders.Select(Path.GetFullPath).ToArray();
        if (loadedFolders == null)
        {
            loadedFolders = modFolders;
            mods = modFolders.Select(folder => new ModContentPack(folder)).ToList();
            mods.ForEach(LoadAssemblies);
            foreach (string file in mods.SelectMany(DefFiles))
            {
                foreach (XElement node in XElement.Load(file).Elements())
                {
                    LoadDef(node);
                }
            }
            crossReferences.ForEach(resolve => resolve());
            foreach (FieldInfo field in AllTypes.Where(type => type.IsDefined(typeof(DefOf))).SelectMany(type => type.GetFields()))
            {
                field.SetValue(null, FindDef(field.FieldType, field.Name));
            }
        }
        else if (!loadedFolders.SequenceEqual(modFolders))
        {
            throw new InvalidOperationException("The game restarts to change its mods: start a new process.");
        }
        List<Mod> created = mods.SelectMany(pack => pack.assemblies.SelectMany(assembly => assembly.GetTypes())
            .Where(type => type.IsSubclassOf(typeof(Mod)) && !type.IsAbstract)
            .Select(type => (Mod)Activator.CreateInstance(type, pack))).ToList();
        foreach (Type type in AllTypes.Where(type => type.IsDefined(typeof(StaticConstructorOnStartup))))
        {
            RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }
        return created;
    }

    private static void LoadAssemblies(ModContentPack mod)
    {
        string folder = Path.Combine(mod.RootDir, "Assemblies");
        foreach (string file in Directory.Exists(folder) ? Directory.GetFiles(folder, "*.dll").Order() : Enumerable.Empty<string>())
        {
            // An assembly that the process already references by name is used as it is.
            try
            {
                mod.assemblies.Add(Assembly.Load(Path.GetFileNameWithoutExtension(file)));
            }
            catch (FileNotFoundException)
            {
                mod.assemblies.Add(Assembly.LoadFrom(file));
            }
        }
    }

    private static IEnumerable<string> DefFiles(ModContentPack mod)
    {
        string folder = Path.Combine(mod.RootDir, "Defs");
        return Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml", SearchOption.AllDirectories).Order() : Enumerable.Empty<string>();
    }

    private static Type TypeByName(string name) => AllTypes.FirstOrDefault(type => type.FullName == name || type.Name == name);

    private static Def FindDef(Type type, string defName)
    {
        Def def = defs.FirstOrDefault(candidate => type.IsInstanceOfType(candidate) && candidate.defName == defName);
        if (def == null)
        {
            Console.Error.WriteLine($"No {type.Name} named {defName}");
        }
        return def;
    }

    private static void LoadDef(XElement node)
    {
        Type type = TypeByName(node.Name.LocalName);
        if (type == null || !type.IsSubclassOf(typeof(Def)))
        {
            Console.Error.WriteLine($"Unknown def type {node.Name}");
            return;
        }
        defs.Add((Def)Fill(Activator.CreateInstance(type), node));
    }

    /// <summary>Sets each field named by a child element. Elements that the stand-in has no
    /// field for, such as drawing data, are skipped.</summary>
    private static object Fill(object target, XElement node)
    {
        foreach (XElement child in node.Elements())
        {
            FieldInfo field = target.GetType().GetField(child.Name.LocalName);
            field?.SetValue(target, Parse(field.FieldType, child, value => field.SetValue(target, value)));
        }
        return target;
    }

    /// <summary>A def is set by defName once all are loaded. A list entry not named li, such as
    /// MoveSpeed in statBases, names the def of its item's first field and holds its second.</summary>
    private static object Parse(Type type, XElement node, Action<object> setLater)
    {
        if (type.IsSubclassOf(typeof(Def)))
        {
            crossReferences.Add(() => setLater(FindDef(type, node.Value)));
            return null;
        }
        if (type == typeof(Type))
        {
            return TypeByName(node.Value);
        }
        if (type == typeof(string) || type.IsPrimitive)
        {
            return Convert.ChangeType(node.Value, type, CultureInfo.InvariantCulture);
        }
        if (!type.IsGenericType)
        {
            return Fill(Activator.CreateInstance(type), node);
        }
        var list = (IList)Activator.CreateInstance(type);
        Type itemType = type.GetGenericArguments()[0];
        foreach (XElement item in node.Elements())
        {
            int index = list.Add(null);
            if (item.Name == "li")
            {
                list[index] = Parse(itemType, item, value => list[index] = value);
                continue;
            }
            object entry = Activator.CreateInstance(itemType);
            FieldInfo[] fields = itemType.GetFields();
            crossReferences.Add(() => fields[0].SetValue(entry, FindDef(fields[0].FieldType, item.Name.LocalName)));
            fields[1].SetValue(entry, Parse(fields[1].FieldType, item, null));
            list[index] = entry;
        }
        return list;
    }
}
