// Plain stand-in for the game's assembly: the members the plugin calls, and what the host needs to drive them.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Splatform;
using UnityEngine;

public class Character : MonoBehaviour
{
    public float m_health = 100f;

    public float GetHealth() => m_health;
}

public class Player : Character
{
    public static Player m_localPlayer;
    public Dictionary<string, string> m_customData = new Dictionary<string, string>();
}

public class HitData
{
    public Character m_attacker;

    public Character GetAttacker() => m_attacker;
}

public class Destructible : MonoBehaviour
{
    /// <summary>
    /// Any hit destroys the object here, with none of the health or damage checks the game's
    /// Destructible makes.
    /// </summary>
    public void Damage(HitData hit) => Destroy(hit);

    // Without NoInlining .NET inlines this into Damage, and a Harmony patch on it never runs.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Destroy(HitData hit) => ZNetScene.instance.Destroy(gameObject);
}

public class InventoryGui : MonoBehaviour
{
    private static InventoryGui _instance;
    private bool _visible;

    public static bool IsVisible() => _instance != null && _instance._visible;

    public void Show() => _visible = true;

    private void Awake() => _instance = this;

    private void Update()
    {
        if (ZInput.GetButtonDown("JoyButtonB") || ZInput.GetKeyDown(KeyCode.Escape, true))
        {
            _visible = false;
        }
    }
}

public static class ZInput
{
    public static bool GetButtonDown(string name) => Engine.Key == name;

    public static bool GetKeyDown(KeyCode key, bool logWarning) => Engine.Key == key.ToString();
}

public class Minimap
{
    public static Minimap instance;
    public readonly List<PinData> m_pins = new List<PinData>();
#pragma warning disable 169 // set by the plugin through reflection
    private bool m_pinUpdateRequired;
#pragma warning restore 169

    public enum PinType
    {
        EventArea
    }

    public class PinData
    {
        public Vector3 m_pos;
        public float m_worldSize;
    }

    public PinData AddPin(Vector3 pos, PinType type, string name, bool save, bool isChecked, long ownerID,
        PlatformUserID author)
    {
        // Only the position is kept; the type, name and other arguments are dropped, where the
        // game's AddPin records them on the pin.
        var pin = new PinData { m_pos = pos };
        m_pins.Add(pin);
        return pin;
    }

    public void RemovePin(PinData pin) => m_pins.Remove(pin);
}

// A class here, so each ZDO's id is equal only to itself.
public sealed class ZDOID
{
    public static readonly ZDOID None = new ZDOID();
}

public class ZDO
{
    private readonly int _prefab;
    private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
    public ZDOID m_uid = new ZDOID();

    public ZDO(int prefab) => _prefab = prefab;

    public bool IsValid() => m_uid != ZDOID.None;

    public int GetPrefab() => _prefab;

    public bool GetBool(int hash, bool defaultValue) => _bools.TryGetValue(hash, out var value) ? value : defaultValue;

    public void Set(int hash, bool value) => _bools[hash] = value;
}

public class ZDOMan
{
    public static ZDOMan instance;
    private readonly Dictionary<ZDOID, ZDO> _objects = new Dictionary<ZDOID, ZDO>();

    public ZDO GetZDO(ZDOID id) => _objects.TryGetValue(id, out var zdo) ? zdo : null;

    // Zones are not modelled: every object counts as near.
    public void FindSectorObjects(Vector2i sector, int area, List<ZDO> sectorObjects, List<ZDO> distantSectorObjects) =>
        sectorObjects.AddRange(_objects.Values);

    public ZDO CreateNewZDO(int prefab)
    {
        var zdo = new ZDO(prefab);
        _objects[zdo.m_uid] = zdo;
        return zdo;
    }

    public void DestroyZDO(ZDO zdo)
    {
        _objects.Remove(zdo.m_uid);
        zdo.m_uid = ZDOID.None;
    }
}

public class ZNetView : MonoBehaviour
{
    public ZDO m_zdo;

    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
}

public class ZNetScene
{
    public static ZNetScene instance;
    private readonly Dictionary<ZDO, ZNetView> _instances = new Dictionary<ZDO, ZNetView>();

    public ZNetView FindInstance(ZDO zdo) => _instances.TryGetValue(zdo, out var view) ? view : null;

    // For the host: a networked "prefab(Clone)" at the position, with its ZDO and a T component.
    public T Spawn<T>(string prefab, Vector3 position) where T : Component, new()
    {
        var obj = new GameObject(prefab + "(Clone)");
        obj.transform.position = position;
        var view = obj.AddComponent<ZNetView>();
        view.m_zdo = ZDOMan.instance.CreateNewZDO(prefab.GetStableHashCode());
        _instances[view.m_zdo] = view;
        return obj.AddComponent<T>();
    }

    public void Destroy(GameObject obj)
    {
        var zdo = obj.GetComponent<ZNetView>().m_zdo;
        _instances.Remove(zdo);
        ZDOMan.instance.DestroyZDO(zdo);
        Object.Destroy(obj);
    }
}

public class ZoneSystem
{
    public static ZoneSystem instance;

    /// <summary>
    /// Every point maps to the same zone here, unlike the game, which derives the zone from the
    /// position.
    /// </summary>
    public static Vector2i GetZone(Vector3 point) => default(Vector2i);
}

public struct Vector2i
{
}

public static class SimulationDistance
{
    public const int OriginalDistance = 4;
}

public static class ZDOVars
{
    public static readonly int s_dead = "dead".GetStableHashCode();
}

public static class Utils
{
    public static string GetPrefabName(GameObject obj) => obj.name.Replace("(Clone)", "");
}

public static class StringExtensionMethods
{
    public static int GetStableHashCode(this string text)
    {
        // This is not the game's hash, so values computed here match only other values computed
        // here.
        var hash = 17;
        foreach (var c in text)
        {
            hash = hash * 31 + c;
        }
        return hash;
    }
}

namespace Splatform
{
    public struct PlatformUserID
    {
    }
}
