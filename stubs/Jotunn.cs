// Stand-in for the Jotunn modding library, written from the mod's calls: logging, console commands,
// localizations, custom pieces in piece tables, the game's prefab cache and the vanilla-prefabs
// event, and asset bundles from embedded resources.
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Jotunn
{
    public static class Logger
    {
        /// <summary>
        /// Lines go to the console here; Jotunn writes through BepInEx's logging instead.
        /// </summary>
        public static void LogInfo(object data) { System.Console.WriteLine("[Info   :Jotunn] " + data); }
        public static void LogWarning(object data) { System.Console.WriteLine("[Warning:Jotunn] " + data); }
        public static void LogError(object data) { System.Console.WriteLine("[Error  :Jotunn] " + data); }
    }
}

namespace Jotunn.Configs
{
    public class PieceConfig
    {
        public string PieceTable { get; set; }
        public string Category { get; set; }
        public RequirementConfig[] Requirements { get; set; } = new RequirementConfig[0];
    }

    public class RequirementConfig
    {
        public string Item { get; set; }
        public int Amount { get; set; }
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args);
    }

    public class CustomLocalization
    {
        private readonly Dictionary<string, Dictionary<string, string>> languages =
            new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, Dictionary<string, string> tokens)
        {
            lock (languages)
            {
                if (!languages.TryGetValue(language, out var texts)) { languages[language] = texts = new Dictionary<string, string>(); }
                foreach (var token in tokens) { texts[token.Key] = token.Value; }
            }
        }

        /// <summary>A file whose first line is "language,English,German…" and whose other lines are "token,text,text…".</summary>
        public void AddFileByPath(string path)
        {
            var lines = File.ReadAllLines(path).Where(l => l.Trim().Length > 0).Select(l => l.Split(',')).ToList();
            if (lines.Count == 0) { return; }
            for (int column = 1; column < lines[0].Length; column++)
            {
                var texts = new Dictionary<string, string>();
                foreach (var line in lines.Skip(1).Where(l => column < l.Length)) { texts[line[0].Trim()] = line[column].Trim(); }
                AddTranslation(lines[0][column].Trim(), texts);
            }
        }

        public Dictionary<string, string> GetTranslations(string language)
        {
            lock (languages)
            {
                return languages.TryGetValue(language, out var texts) ? new Dictionary<string, string>(texts) : new Dictionary<string, string>();
            }
        }
    }

    public class CustomPiece
    {
        public GameObject PiecePrefab { get; }
        public string PieceTable { get; }

        /// <summary>Applies the config's category and requirements to the prefab's Piece.</summary>
        public CustomPiece(GameObject piecePrefab, bool fixReference, PieceConfig pieceConfig)
        {
            // fixReference is ignored here; Jotunn uses it to replace mock references in the
            // prefab with the game's own objects.
            PiecePrefab = piecePrefab;
            PieceTable = pieceConfig.PieceTable;
            var piece = piecePrefab.GetComponent<Piece>();
            piece.m_category = Managers.PieceManager.Instance.AddPieceCategory(pieceConfig.Category);
            // Requirements become item names at once here; in the game a requirement points to an
            // ItemDrop, which Jotunn looks up by the item name once the game's items exist.
            piece.m_resources = pieceConfig.Requirements
                .Select(r => new Piece.Requirement { m_resItem = r.Item, m_amount = r.Amount }).ToArray();
        }
    }
}

namespace Jotunn.Managers
{
    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        private readonly Dictionary<string, PieceTable> tables = new Dictionary<string, PieceTable>();
        // The game's categories, then the ones that pieces ask for by a new name.
        private readonly List<string> categories = Enum.GetNames(typeof(Piece.PieceCategory)).ToList();

        public Piece.PieceCategory AddPieceCategory(string name)
        {
            if (!categories.Contains(name)) { categories.Add(name); }
            return (Piece.PieceCategory)categories.IndexOf(name);
        }

        public string GetCategoryName(Piece.PieceCategory category) => categories[(int)category];

        /// <summary>Adds the piece to its table, made on first use; a prefab already there is not added twice.</summary>
        public bool AddPiece(CustomPiece customPiece)
        {
            if (!tables.TryGetValue(customPiece.PieceTable, out var table)) { tables[customPiece.PieceTable] = table = new PieceTable(); }
            if (table.m_pieces.Contains(customPiece.PiecePrefab)) { return false; }
            table.m_pieces.Add(customPiece.PiecePrefab);
            return true;
        }

        public PieceTable GetPieceTable(string name) => tables.TryGetValue(name, out var table) ? table : null;
    }

    public class PrefabManager
    {
        private static bool vanillaPrefabsAvailable;

        /// <summary>Raised once, after the game's ZNetScene has woken and made its prefabs.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        static PrefabManager()
        {
            new Harmony("Jotunn").Patch(AccessTools.Method(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(PrefabManager), nameof(ZNetScene_Awake_Postfix)));
        }

        private static void ZNetScene_Awake_Postfix()
        {
            if (vanillaPrefabsAvailable) { return; }
            vanillaPrefabsAvailable = true;
            OnVanillaPrefabsAvailable?.Invoke();
        }

        public static class Cache
        {
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object => ZNetScene.instance?.GetPrefab(name) as T;
        }
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        private readonly CustomLocalization localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => localization;
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();
        public List<ConsoleCommand> CustomCommands { get; } = new List<ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand cmd) { CustomCommands.Add(cmd); }
    }
}

namespace Jotunn.Utils
{
    public static class AssetUtils
    {
        public static AssetBundle LoadAssetBundleFromResources(string bundleName, Assembly resourceAssembly)
        {
            var resource = resourceAssembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(bundleName));
            if (resource == null)
            {
                Logger.LogError("AssetBundle " + bundleName + " not found in assembly manifest");
                return null;
            }
            using var stream = resourceAssembly.GetManifestResourceStream(resource);
            var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return AssetBundle.LoadFromMemory(bytes.ToArray());
        }
    }
}
