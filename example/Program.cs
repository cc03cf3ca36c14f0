// The example host: does what BepInEx and the game would, then reads the player's input.
using BepInEx;
using Jotunn.Managers;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Out = System.Console;

// BepInEx: its folders under ./BepInEx, the mod installed with its Translations folder, its plug-in woken.
Paths.BepInExRootPath = Path.GetFullPath("BepInEx");
// Paths.PluginPath is built from the root set on the line above, so that line must come first; the
// mod's LoadTranslations returns at once when this Translations folder is missing.
Directory.CreateDirectory(Path.Combine(Paths.PluginPath, "MyDirtyHoe", "Translations"));
var plugin = Assembly.Load("MyDirtyHoe").GetTypes().First(t => t.GetCustomAttribute<BepInPlugin>() != null);
// Adding the component runs the plug-in's Awake, which subscribes to OnVanillaPrefabsAvailable;
// that event fires from the postfix on ZNetScene's Awake, so the plug-in has to wake before
// ZNetScene below or the pieces are never added.
new GameObject("BepInEx_Manager").AddComponent(plugin);

// The game: its managers wake, then a local player at the origin in a small world.
new GameObject("_AudioMan").AddComponent<AudioMan>();
new GameObject("_Game").AddComponent<Game>();
new GameObject("_ZNetScene").AddComponent<ZNetScene>();
// ObjectDB's Awake builds the name-hash lookup of terrain ops that Place searches.
new GameObject("_ObjectDB").AddComponent<ObjectDB>();
Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
// Pieces built with this ID count as the player's own for Piece.IsCreator; the others use creator
// 2.
long me = Game.instance.GetPlayerProfile().GetPlayerID();

// Each spawned object gets a ZNetView, which is what PrintWorld lists and measures.
T Spawn<T>(string name, float x, float z) where T : Component
{
    var go = new GameObject(name);
    go.transform.position = new Vector3(x, 0, z);
    go.AddComponent<ZNetView>();
    return go.AddComponent<T>();
}
Spawn<TreeBase>("Beech", 5, 0);
Spawn<TreeBase>("Pine", 0, 20);
Spawn<TreeBase>("Oak", 40, 0);
Spawn<Destructible>("Rock", -6, 0);
Spawn<Destructible>("Stump", 0, -8).m_destructibleType = DestructibleType.Tree;
Spawn<Destructible>("Spawner", 3, 3).m_destructibleType = DestructibleType.Character;
Spawn<Pickable>("RaspberryBush", 2, 2);
Spawn<Pickable>("BlueberryBush", 30, 0);
void Build(string name, float x, float z, Piece.PieceCategory category, long creator)
{
    var piece = Spawn<Piece>(name, x, z);
    piece.m_category = category;
    piece.m_creator = creator;
}
// Pieces stand at varied distances from the origin, for example MyWall at 4 m and MyFar_Wall at 25
// m, on both sides of the 10 m PieceRadius default.
Build("MyWall", 4, 0, Piece.PieceCategory.Building, me);
Build("MyFar_Wall", 25, 0, Piece.PieceCategory.Building, me);
Build("TheirSign", 0, 4, Piece.PieceCategory.Misc, 2);
Build("TheirWorkbench", -4, 0, Piece.PieceCategory.Crafting, 2);
Build("TheirFarChest", 0, -15, Piece.PieceCategory.Furniture, 2);

Out.WriteLine("_DirtyHoePieceTable:");
foreach (var prefab in PieceManager.Instance.GetPieceTable("_DirtyHoePieceTable").m_pieces)
{
    var piece = prefab.GetComponent<Piece>();
    var cost = piece.m_resources.Where(r => r.m_resItem == "Stone").Sum(r => r.m_amount);
    // The category name comes from PieceManager because categories it adds get numbers past the
    // enum's names; a null effect prefab prints an empty column.
    Out.WriteLine($"  {prefab.name,-22} {PieceManager.Instance.GetCategoryName(piece.m_category),-6} " +
        $"{piece.m_placeEffect.m_effectPrefabs[0].m_prefab?.name,-24} Stone {cost}");
}
PrintWorld();
Out.WriteLine("Commands: help, remove_forestry, remove_pieces, scroll <amount> [key], place <piece> <radius>, text <language> <token>, quit");

string line;
while ((line = Out.ReadLine()) != null && line.Trim() != "quit")
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) { continue; }
    // The mod's registered commands are matched first, so one with the same name as a built-in
    // word below would be run instead.
    var command = CommandManager.Instance.CustomCommands.Find(c => c.Name == words[0]);
    try
    {
        if (command != null) { command.Run(words.Skip(1).ToArray()); }
        else if (words[0] == "help")
        {
            foreach (var c in CommandManager.Instance.CustomCommands) { Out.WriteLine($"  {c.Name} - {c.Help}"); }
        }
        else if (words[0] == "scroll" && words.Length >= 2) { Scroll(float.Parse(words[1]), words.Length > 2 ? Enum.Parse<KeyCode>(words[2], true) : KeyCode.None); }
        else if (words[0] == "place" && words.Length == 3) { Place(words[1], float.Parse(words[2])); }
        else if (words[0] == "text" && words.Length == 3)
        {
            // GetTranslations gives a copy, or an empty dictionary for an unknown language, so an
            // unknown token prints the fallback line.
            var texts = LocalizationManager.Instance.GetLocalization().GetTranslations(words[1]);
            Out.WriteLine(texts.TryGetValue(words[2], out var text) ? text : $"no {words[1]} text for {words[2]}");
        }
        else { Out.WriteLine($"unknown command: {line.Trim()} (try help)"); }
    }
    catch (Exception e) when (e is FormatException || e is ArgumentException) { Out.WriteLine("bad input: " + e.Message); }
    PrintWorld();
}

// The game reads the wheel while the player is placing a piece, with the key held if one is given.
void Scroll(float amount, KeyCode key)
{
    // The wheel value and place mode are set, the key is held if given, and the wheel is then read
    // back through ZInput.GetMouseScrollWheel, so any patch on that method decides the printed
    // value.
    ZInput.mouseScrollWheel = amount;
    Player.m_localPlayer.placeMode = true;
    if (key != KeyCode.None) { Input.heldKeys.Add(key); }
    Out.WriteLine("the game reads the scroll wheel as " + ZInput.GetMouseScrollWheel());
    Input.heldKeys.Clear();
    Player.m_localPlayer.placeMode = false;
}

// The player places the piece's op with another radius; the game sends the settings of the
// registered prefab with the placed op, and the receiving side reads them back.
void Place(string name, float radius)
{
    // The lookup key is the stable hash of the name, the same hash UpdateRegisters takes from each
    // op's name.
    if (!ObjectDB.instance.TryGetTerrainOp(name.GetStableHashCode(), out var registered))
    {
        Out.WriteLine("no terrain op named " + name);
        return;
    }
    var s = registered.m_settings;
    var placed = new GameObject(name + "(Clone)").AddComponent<TerrainOp>();
    // The variant flags are copied, but all four radii take the new radius whichever flag is set.
    placed.m_settings = new TerrainOp.Settings
    {
        m_level = s.m_level, m_raise = s.m_raise, m_smooth = s.m_smooth, m_paintCleared = s.m_paintCleared,
        m_levelRadius = radius, m_raiseRadius = radius, m_smoothRadius = radius, m_paintRadius = radius
    };
    var wire = new ZPackage();
    // Serialize runs on the registered settings with the placed op as its second argument; the
    // stub writes only the settings' own fields, so unless a patch on Serialize uses that
    // argument, a registered radius of 3 and a new radius of 10 still send 3.
    s.Serialize(wire, placed);
    UnityEngine.Object.Destroy(placed.gameObject);
    // Writing left the position at the end; without rewinding, the first ReadBool would throw
    // EndOfStreamException.
    wire.SetPos(0);
    var got = TerrainOp.Settings.Deserialize(wire);
    var received = Radius(got);
    Out.WriteLine($"{name}: registered radius {Radius(s)}, the receiving side gets {received}");
}

// The first enabled variant in the order level, raise, smooth wins, else the paint radius: raise
// alone gives m_raiseRadius, and no flag at all gives m_paintRadius.
static float Radius(TerrainOp.Settings s) =>
    s.m_level ? s.m_levelRadius : s.m_raise ? s.m_raiseRadius : s.m_smooth ? s.m_smoothRadius : s.m_paintRadius;

void PrintWorld()
{
    var origin = Player.m_localPlayer.transform.position;
    Out.WriteLine("world: " + string.Join(", ", UnityEngine.Object.FindObjectsOfType<ZNetView>()
        .Select(v => $"{v.name} {Vector3.Distance(v.transform.position, origin)}m")));
}
