// Stand-in for the game (its global-namespace classes and Splatform): plain versions of the members
// that the mod and its host call. Methods that the mod patches are kept from inlining.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public bool placeMode;

    public bool InPlaceMode() => placeMode;
}

public static class Hud
{
    public static bool pieceSelectionVisible;

    public static bool IsPieceSelectionVisible() => pieceSelectionVisible;
}

public static class ZInput
{
    /// <summary>How far the host turned the wheel this frame.</summary>
    public static float mouseScrollWheel;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel() => mouseScrollWheel;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        // The game's ZNetScene registers every prefab of the game; this one makes only these four,
        // as assets outside the scene, each holding just an AudioSource.
        foreach (var name in new[] { "sfx_build_hoe", "sfx_build_cultivator", "sfx_build_hammer_stone", "sfx_Potion_stamina_Start" })
        {
            var prefab = new GameObject(name, false);
            prefab.AddComponent<AudioSource>();
            m_prefabs.Add(prefab);
        }
    }

    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p.name == name);
}

public class AudioMan : MonoBehaviour
{
    public static AudioMan instance;
    public AudioMixerGroup m_ambientMixer = new AudioMixerGroup { name = "Ambient" };

    private void Awake() { instance = this; }
}

public class EffectList
{
    public EffectData[] m_effectPrefabs;

    public class EffectData
    {
        public GameObject m_prefab;
    }
}

public class Piece : MonoBehaviour
{
    public enum PieceCategory { Misc, Crafting, Building, Furniture }

    public PieceCategory m_category;
    public EffectList m_placeEffect;
    public Requirement[] m_resources = new Requirement[0];
    public long m_creator;

    public class Requirement
    {
        public string m_resItem;
        public int m_amount;
    }

    public bool IsCreator() => m_creator == Game.instance.GetPlayerProfile().GetPlayerID();

    public void SetCreator(long uid, string platformUserID) { m_creator = uid; }

    public static void GetAllPiecesInRadius(Vector3 p, float radius, List<Piece> pieces) =>
        pieces.AddRange(FindObjectsOfType<Piece>().Where(piece => Vector3.Distance(piece.transform.position, p) < radius));
}

public class PieceTable
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class TreeBase : MonoBehaviour { }

public class Pickable : MonoBehaviour { }

public enum DestructibleType { None, Default, Tree, Character }

public class Destructible : MonoBehaviour
{
    public DestructibleType m_destructibleType = DestructibleType.Default;
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Removes its object from the world.</summary>
    public void Destroy() { Destroy(gameObject); }
}

public class Game : MonoBehaviour
{
    public static Game instance;
    private readonly PlayerProfile m_playerProfile = new PlayerProfile();

    private void Awake() { instance = this; }

    public PlayerProfile GetPlayerProfile() => m_playerProfile;
}

public class PlayerProfile
{
    public long m_playerID = Random.Shared.NextInt64(1, long.MaxValue);

    public long GetPlayerID() => m_playerID;
}

public class TerrainOp : MonoBehaviour
{
    public Settings m_settings = new Settings();

    public class Settings
    {
        public bool m_level;
        public float m_levelRadius;
        public bool m_raise;
        public float m_raiseRadius;
        public bool m_smooth;
        public float m_smoothRadius;
        public bool m_paintCleared;
        public float m_paintRadius;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(ZPackage pkg, UnityEngine.Object prefab)
        {
            pkg.Write(m_level);
            pkg.Write(m_levelRadius);
            pkg.Write(m_raise);
            pkg.Write(m_raiseRadius);
            pkg.Write(m_smooth);
            pkg.Write(m_smoothRadius);
            pkg.Write(m_paintCleared);
            pkg.Write(m_paintRadius);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Settings Deserialize(ZPackage pkg) => new Settings
        {
            m_level = pkg.ReadBool(),
            m_levelRadius = pkg.ReadSingle(),
            m_raise = pkg.ReadBool(),
            m_raiseRadius = pkg.ReadSingle(),
            m_smooth = pkg.ReadBool(),
            m_smoothRadius = pkg.ReadSingle(),
            m_paintCleared = pkg.ReadBool(),
            m_paintRadius = pkg.ReadSingle()
        };
    }
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<TerrainOp> m_terrainOps = new List<TerrainOp>();
    private readonly Dictionary<int, TerrainOp> m_terrainOpByHash = new Dictionary<int, TerrainOp>();

    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateRegisters()
    {
        m_terrainOpByHash.Clear();
        foreach (var op in m_terrainOps) { m_terrainOpByHash[op.name.GetStableHashCode()] = op; }
    }

    public bool TryGetTerrainOp(int hash, out TerrainOp op) => m_terrainOpByHash.TryGetValue(hash, out op);
}

public static class Utils
{
    /// <summary>The prefab's name for an instance's name: "mm_raise(Clone)" gives "mm_raise".</summary>
    public static string GetPrefabName(string name)
    {
        int cut = name.IndexOf('(');
        return (cut < 0 ? name : name.Substring(0, cut)).Trim();
    }
}

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same on every machine and run, unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char c in str) { hash = hash * 33 ^ c; }
            return hash;
        }
    }
}

/// <summary>A byte buffer that values are written to and read back from in order.</summary>
public class ZPackage
{
    private readonly MemoryStream m_stream = new MemoryStream();
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public void Write(int data) { m_writer.Write(data); }
    public void Write(float data) { m_writer.Write(data); }
    public void Write(bool data) { m_writer.Write(data); }
    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public int Size() => (int)m_stream.Length;
    public int GetPos() => (int)m_stream.Position;
    public void SetPos(int pos) { m_stream.Position = pos; }
}

public class TerrainComp : MonoBehaviour
{
#pragma warning disable CS0169, CS0649 // read and written by the mod through reflection
    private bool m_initialized;
    private int m_width;
    private bool[] m_modifiedHeight;
    private float[] m_levelDelta;
    private float[] m_smoothDelta;
    private bool[] m_modifiedPaint;
    private Color[] m_paintMask;
    private ZNetView m_nview;
#pragma warning restore CS0169, CS0649

    /// <summary>
    /// Empty here, so nothing is stored; the game's TerrainComp writes its height and paint changes
    /// to its network data when it saves.
    /// </summary>
    private void Save(bool paintOnly) { }
}

// The UI checks that the mod's key handling asks; nothing of this UI is open here.
public static class Minimap { public static bool IsOpen() => false; }
public static class Console { public static bool IsVisible() => false; }
public static class TextInput { public static bool IsVisible() => false; }
public static class Menu { public static bool IsVisible() => false; }
public static class StoreGui { public static bool IsVisible() => false; }
public static class InventoryGui { public static bool IsVisible() => false; }

public class ZNet
{
    public static ZNet instance = new ZNet();
    public bool InPasswordDialog() => false;
}

public class Chat
{
    public static Chat instance;
    public bool HasFocus() => false;
}

public class TextViewer
{
    public static TextViewer instance;
    public bool IsVisible() => false;
}

namespace Splatform
{
    public interface IUser
    {
        string PlatformUserID { get; }
    }

    public class LocalUser : IUser
    {
        public string PlatformUserID => "Local_" + Environment.UserName;
    }

    public class DistributionPlatform
    {
        public IUser LocalUser { get; } = new LocalUser();
    }

    public static class PlatformManager
    {
        public static DistributionPlatform DistributionPlatform { get; } = new DistributionPlatform();
    }
}
