/*
 * Lets a Valheim player pick one quarry prefab and then hunts the nearest live instance of it
 * within range, marking it on the minimap with an event-area circle. Update restores the saved
 * choice when the local player changes and calls Scan every half second. Scan drops hunts that are
 * finished or stale, keeps or re-picks a target, and moves the pin. A target counts as completed
 * 30 seconds after the player first steps inside its circle. Harmony patches attach the hunting
 * menu to the inventory, let Escape or the B button close it, and record catalog prefabs destroyed
 * by the local player.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DadsHunting
{
    [BepInPlugin(Guid, Name, Version)]
    [BepInProcess("valheim.exe")]
    public sealed class DadsHuntingPlugin : BaseUnityPlugin
    {
        public const string Guid = "com.ralbetro.dadshunting";
        public const string Name = "DadsHunting";
        public const string Version = "1.0.5";
        /// <summary>
        /// Key under which the chosen prefab name is stored in the player's m_customData, so the
        /// choice is restored when that player is next seen by Update.
        /// </summary>
        private const string SelectionKey = "DadsHunting.SelectedQuarry";

        private static readonly FieldInfo PinUpdateRequired = AccessTools.Field(typeof(Minimap), "m_pinUpdateRequired");

        private Harmony _harmony;
        private ConfigEntry<float> _detectionRange;
        private ConfigEntry<float> _circleDiameter;
        private string _selection = "";
        private ZDOID _targetId = ZDOID.None;
        private float _nextScan;
        private Player _player;
        private Minimap.PinData _pin;
        private Minimap _pinMap;
        private Vector3 _circleCenter;
        /// <summary>
        /// Finished hunts keyed by object id, holding the circle center at completion; these
        /// objects are skipped when choosing a new target until Scan releases them.
        /// </summary>
        private readonly Dictionary<ZDOID, Vector3> _completed = new Dictionary<ZDOID, Vector3>();
        /// <summary>
        /// Scratch list of ids to drop from _completed, filled first because removing entries while
        /// enumerating the dictionary would throw.
        /// </summary>
        private readonly List<ZDOID> _releaseCompleted = new List<ZDOID>();
        private readonly List<ZDO> _nearObjects = new List<ZDO>();
        private readonly List<ZDO> _farObjects = new List<ZDO>();
        /// <summary>
        /// Time the player first came within the circle, or -1 when they have not yet entered it
        /// for the current target.
        /// </summary>
        private float _enteredAt = -1f;

        internal static DadsHuntingPlugin Instance { get; private set; }
        internal string Selection => _selection;

        private void Awake()
        {
            Instance = this;
            _detectionRange = Config.Bind("Radar", "Detection Range", 50f,
                new ConfigDescription("Distance in meters at which selected quarry appears on the map.",
                    new AcceptableValueRange<float>(1f, 1000f)));
            _circleDiameter = Config.Bind("Radar", "Circle Diameter", 25f,
                new ConfigDescription("Diameter in meters of the hunting area.",
                    new AcceptableValueRange<float>(2f, 500f)));
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(DadsHuntingPlugin).Assembly);
        }

        /// <summary>
        /// A null quarry maps to the empty name, which clears the selection and stops scanning.
        /// Choosing the current name again returns early, so finished hunts are kept.
        /// </summary>
        internal void Select(Quarry quarry)
        {
            var name = quarry?.Prefab ?? "";
            if (_selection == name)
            {
                return;
            }
            _selection = name;
            _completed.Clear();
            ClearTarget();
            if (_player != null)
            {
                _player.m_customData[SelectionKey] = _selection;
            }
        }

        private void Update()
        {
            var player = Player.m_localPlayer;
            // A new or missing local player resets all hunt state. The saved selection is used
            // only if the catalog still knows that prefab name; otherwise it falls back to empty.
            if (player != _player)
            {
                ClearTarget();
                _completed.Clear();
                _player = player;
                _selection = player != null && player.m_customData.TryGetValue(SelectionKey, out var saved)
                    && QuarryCatalog.Find(saved) != null ? saved : "";
            }

            if (player == null || Minimap.instance == null || string.IsNullOrEmpty(_selection))
            {
                ClearTarget();
                return;
            }

            if (Time.time < _nextScan)
            {
                return;
            }

            // Throttles the sector query and pin updates to two per second.
            _nextScan = Time.time + 0.5f;
            Scan(player, Minimap.instance);
        }

        private void Scan(Player player, Minimap map)
        {
            var quarry = QuarryCatalog.Find(_selection);
            if (quarry == null || !QuarryCatalog.Unlocked(quarry))
            {
                ClearTarget();
                return;
            }

            var playerPosition = player.transform.position;
            // Squared to match SquaredDistanceXZ, e.g. a 50 m range gives 2500.
            var squaredRange = _detectionRange.Value * _detectionRange.Value;
            // Diameter squared times 0.25 is the squared radius, e.g. a 25 m diameter gives 12.5²
            // = 156.25.
            var squaredRadius = _circleDiameter.Value * _circleDiameter.Value * 0.25f;
            var zdos = ZDOMan.instance;
            var scene = ZNetScene.instance;
            if (zdos == null || scene == null || ZoneSystem.instance == null)
            {
                ClearTarget();
                return;
            }

            _nearObjects.Clear();
            _farObjects.Clear();
            zdos.FindSectorObjects(ZoneSystem.GetZone(playerPosition), SimulationDistance.OriginalDistance,
                _nearObjects, _farObjects);
            var prefabHash = _selection.GetStableHashCode();
            _releaseCompleted.Clear();
            // A finished hunt is released once its object is gone, dead or not live, or more than
            // a radius from the player, so walking away lets that animal be hunted again.
            foreach (var pair in _completed)
            {
                var zdo = zdos.GetZDO(pair.Key);
                if (zdo == null || !TryGetLivePosition(zdo, scene, prefabHash, out var position)
                    || SquaredDistanceXZ(playerPosition, position) > squaredRadius)
                {
                    _releaseCompleted.Add(pair.Key);
                }
            }

            foreach (var objectId in _releaseCompleted)
            {
                _completed.Remove(objectId);
            }

            var target = _targetId == ZDOID.None ? null : zdos.GetZDO(_targetId);
            var targetPosition = default(Vector3);
            // The current target is kept only while it is still live and within detection range;
            // otherwise a new one is searched for.
            if (target != null && (!TryGetLivePosition(target, scene, prefabHash, out targetPosition)
                || SquaredDistanceXZ(playerPosition, targetPosition) > squaredRange))
            {
                target = null;
            }

            if (target == null)
            {
                ClearTarget();

                // Starting the best distance at the squared range means only objects within range
                // can win. Because of <=, a later object at exactly the same distance replaces an
                // earlier one.
                var nearest = squaredRange;
                foreach (var zdo in _nearObjects)
                {
                    if (!_completed.ContainsKey(zdo.m_uid) && TryGetLivePosition(zdo, scene, prefabHash, out var position))
                    {
                        var distance = SquaredDistanceXZ(playerPosition, position);
                        if (distance <= nearest)
                        {
                            nearest = distance;
                            target = zdo;
                            targetPosition = position;
                        }
                    }
                }

                if (target != null)
                {
                    _targetId = target.m_uid;
                    _enteredAt = -1f;
                }
            }

            if (target == null)
            {
                return;
            }

            _circleCenter = targetPosition;
            // A pin is created only when there is none or the minimap instance changed; otherwise
            // the existing pin is moved so markers do not pile up.
            if (_pin == null || _pinMap != map)
            {
                ClearPin();
                _pinMap = map;
                _pin = map.AddPin(_circleCenter, Minimap.PinType.EventArea, "", false, false,
                    0, default(Splatform.PlatformUserID));
            }

            _pin.m_pos = _circleCenter;
            _pin.m_worldSize = _circleDiameter.Value;
            // Sets the minimap's private pin-update flag through reflection; the null-conditional
            // skips this when the field lookup found nothing.
            PinUpdateRequired?.SetValue(map, true);

            // The timer starts on the first scan inside the circle and is not reset if the player
            // leaves it while the target stays the same.
            if (SquaredDistanceXZ(playerPosition, _circleCenter) <= squaredRadius && _enteredAt < 0f)
            {
                _enteredAt = Time.time;
            }
            if (_enteredAt >= 0f && Time.time - _enteredAt >= 30f)
            {
                // The circle center is recorded and the target cleared, so the next scan picks a
                // different nearby animal.
                _completed[_targetId] = _circleCenter;
                ClearTarget();
            }
        }

        private static float SquaredDistanceXZ(Vector3 a, Vector3 b)
        {
            var dx = a.x - b.x;
            var dz = a.z - b.z;
            return dx * dx + dz * dz;
        }

        private static bool TryGetLivePosition(ZDO zdo, ZNetScene scene, int prefabHash, out Vector3 position)
        {
            position = default(Vector3);
            // Rejects objects of another prefab or flagged dead in synced data, before looking for
            // a loaded instance.
            if (!zdo.IsValid() || zdo.GetPrefab() != prefabHash || zdo.GetBool(ZDOVars.s_dead, false))
            {
                return false;
            }
            var view = scene.FindInstance(zdo);
            if (view == null || !view.IsValid())
            {
                return false;
            }
            var character = view.GetComponent<Character>();
            // Only objects with a Character component get the health check; others pass once their
            // view is valid.
            if (character != null && character.GetHealth() <= 0f)
            {
                return false;
            }
            position = view.transform.position;
            return true;
        }

        private void ClearTarget()
        {
            ClearPin();
            _targetId = ZDOID.None;
            _enteredAt = -1f;
        }

        /// <summary>
        /// Removes the pin from the map that created it, then forgets both, so a later Scan creates
        /// a fresh pin.
        /// </summary>
        private void ClearPin()
        {
            if (_pin != null && _pinMap != null)
            {
                _pinMap.RemovePin(_pin);
            }
            _pin = null;
            _pinMap = null;
        }

        /// <summary>
        /// Also clears the static Instance, but only if it still points to this object.
        /// </summary>
        private void OnDestroy()
        {
            ClearTarget();
            _harmony?.UnpatchSelf();
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Awake")]
    internal static class HuntingInventoryPatch
    {
        /// <summary>
        /// Each inventory GUI gets its own HuntingMenu when it wakes.
        /// </summary>
        private static void Postfix(InventoryGui __instance)
        {
            __instance.gameObject.AddComponent<HuntingMenu>();
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class HuntingInventoryClosePatch
    {
        /// <summary>
        /// Returning false skips InventoryGui.Update for that frame, so the Escape or B press only
        /// closes the hunting menu. All other cases run the original.
        /// </summary>
        private static bool Prefix(InventoryGui __instance)
        {
            var menu = __instance.GetComponent<HuntingMenu>();
            if (menu == null || !menu.IsOpen ||
                (!ZInput.GetButtonDown("JoyButtonB") && !ZInput.GetKeyDown(KeyCode.Escape, true)))
            {
                return true;
            }
            menu.Close();
            return false;
        }
    }

    [HarmonyPatch(typeof(Destructible), "Destroy", typeof(HitData))]
    internal static class HuntingDestructiblePatch
    {
        private static void Prefix(Destructible __instance, HitData hit)
        {
            // Ignores destroys caused by anyone but the local player. The null check also covers
            // the case where both the attacker and the local player are null.
            if (hit?.GetAttacker() != Player.m_localPlayer || Player.m_localPlayer == null)
            {
                return;
            }
            var name = Utils.GetPrefabName(__instance.gameObject);
            if (QuarryCatalog.Find(name) != null)
            {
                // Stores a per-prefab kill marker in the player's custom data.
                Player.m_localPlayer.m_customData["DadsHunting.Killed." + name] = "1";
            }
        }
    }
}
