/*
 * Checks the plugin end to end against the stubs. Each test gets fresh game singletons and a local
 * player at the origin. Load writes a config file and a saved selection and then adds the plugin.
 * Step runs frames with a scripted click or key, and the assertions read the map pin's x and the
 * controls drawn. Dispose destroys every live object, the plugin included, before the next test.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace DadsHunting
{
    // One class, so the tests, which share the patches and the local player, run one at a time.
    public sealed class PluginTests : IDisposable
    {
        private const string Saved = "DadsHunting.SelectedQuarry";
        /// <summary>
        /// The same path the BaseUnityPlugin stub builds, so the text Load writes is what the
        /// plugin's Bind calls parse.
        /// </summary>
        private readonly string _cfg = Path.Combine("BepInEx", "config", DadsHuntingPlugin.Guid + ".cfg");
        private readonly Player _player;
        private GameObject _plugin;

        public PluginTests()
        {
            ZDOMan.instance = new ZDOMan();
            ZNetScene.instance = new ZNetScene();
            ZoneSystem.instance = new ZoneSystem();
            Minimap.instance = new Minimap();
            _player = Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
        }

        public void Dispose() => Engine.Reset();

        /// <summary>
        /// SingleOrDefault throws on two or more pins, so every check through PinX also asserts
        /// there is at most one pin.
        /// </summary>
        private static float? PinX => Minimap.instance.m_pins.SingleOrDefault()?.m_pos.x;

        private void Load(string saved, string config = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_cfg));
            File.WriteAllText(_cfg, config);
            _player.m_customData[Saved] = saved;
            _plugin = new GameObject("BepInEx");
            _plugin.AddComponent<DadsHuntingPlugin>();
        }

        private static T Spawn<T>(string prefab, float x) where T : Component, new() =>
            ZNetScene.instance.Spawn<T>(prefab, new Vector3 { x = x });

        private static void ShowInventory(string click = null)
        {
            new GameObject("Inventory").AddComponent<InventoryGui>().Show();
            // The click is matched in this same frame's OnGUI, so passing "Hunting" opens the menu
            // at once.
            Step(click: click);
        }

        private static void Expect(float? pinX, float seconds = 1f)
        {
            // Moves the clock by the given seconds and runs one frame before the pin is read.
            Step(seconds);
            Assert.Equal(pinX, PinX);
        }

        private static void Step(float seconds = 1f, string click = null, string key = null) =>
            Engine.Frame(Time.time + seconds, click, key);

        [Fact]
        public void LoadingReadsSettingsFromTheFileClamped()
        {
            // The file's 5000 comes back as 1000 after clamping, and the unset Circle Diameter is
            // written with 25.
            Load(null, "[Radar]\nDetection Range = 5000\n");
            var text = File.ReadAllText(_cfg);
            Assert.Contains("Detection Range = 1000", text);
            Assert.Contains("Circle Diameter = 25", text);
        }

        [Fact]
        public void SavedSelectionIsRestoredOnlyForKnownQuarry()
        {
            Spawn<Character>("Deer", 10f);
            Load("Deer");
            Expect(10f);
            // The new player's saved "Wolf" matches no catalog entry, so the pin at x 10 is
            // removed.
            Player.m_localPlayer = new GameObject("Other").AddComponent<Player>();
            Player.m_localPlayer.m_customData[Saved] = "Wolf";
            Expect(null);
        }

        [Fact]
        public void LocalPlayersKillUnlocksLockedQuarry()
        {
            // Crows sit at x 10, 20 and 30; Crow is locked, so the saved selection alone gives no
            // pin.
            var crows = new[] { 10f, 20f, 30f }.Select(x => Spawn<Destructible>("Crow", x)).ToList();
            Load("Crow");
            Expect(null);
            crows[0].Damage(new HitData { m_attacker = new GameObject("Other").AddComponent<Character>() });
            Assert.False(_player.m_customData.ContainsKey("DadsHunting.Killed.Crow"));
            crows[1].Damage(new HitData { m_attacker = _player });
            Assert.Equal("1", _player.m_customData["DadsHunting.Killed.Crow"]);
            // The crows at 10 and 20 are gone, so the one at 30 is the only one left to pin.
            Expect(30f);
        }

        [Fact]
        public void MenuSelectsAndClearsQuarry()
        {
            Spawn<Character>("Deer", 30f);
            Spawn<Character>("Deer", 10f);
            Load(null);
            ShowInventory("Hunting");
            Step(click: "Deer");
            // Crow is drawn disabled, so the click is ignored and the selection stays Deer, pinned
            // at x 10, the nearer deer.
            Step(click: "Crow");
            Assert.Contains(("Crow", false), Engine.Drawn.Select(control => (control.Key, control.Value)));
            Assert.Equal("Deer", _player.m_customData[Saved]);
            Assert.Equal(10f, PinX);
            Step(click: "None");
            Assert.Equal("", _player.m_customData[Saved]);
            Assert.Null(PinX);
        }

        [Fact]
        public void BackClosesMenuBeforeInventory()
        {
            Load(null);
            ShowInventory("Hunting");
            // The stub inventory hides on JoyButtonB, yet it stays visible with only Hunting
            // drawn, so the key closed the menu instead.
            Step(key: "JoyButtonB");
            Assert.True(InventoryGui.IsVisible());
            Assert.Equal("Hunting", Engine.Drawn.Single().Key);
            Step(key: "Escape");
            Assert.False(InventoryGui.IsVisible());
        }

        [Fact]
        public void RadarKeepsNearestLiveDeerInRangeUntilItIsLost()
        {
            // The deer at 5 is dead by its ZDO flag and the one at 6 by zero health, so neither
            // may be pinned, nor the boar at 7.
            Spawn<Character>("Deer", 5f).GetComponent<ZNetView>().m_zdo.Set(ZDOVars.s_dead, true);
            Spawn<Character>("Deer", 6f).m_health = 0f;
            Spawn<Character>("Boar", 7f);
            Spawn<Character>("Deer", 60f);
            var first = Spawn<Character>("Deer", 20f);
            Load("Deer");
            Expect(20f);
            Assert.Equal(25f, Minimap.instance.m_pins[0].m_worldSize);
            var second = Spawn<Character>("Deer", 10f);
            // The nearer deer at 10 does not take the pin while the deer at 20 is still alive.
            Expect(20f);
            first.m_health = 0f;
            Expect(10f);
            ZNetScene.instance.Destroy(second.gameObject);
            Expect(null);
            _player.transform.position = new Vector3 { x = 15f };
            // At x 15 the deer at 60 is 45 away and is pinned; back at the origin it is 60 away
            // and is lost.
            Expect(60f);
            _player.transform.position = default(Vector3);
            Expect(null);
        }

        [Fact]
        public void CompletedHuntIsSkippedUntilPlayerLeavesItsCircle()
        {
            Spawn<Character>("Deer", 1f);
            var next = Spawn<Character>("Deer", 10f);
            Load("Deer");
            Expect(1f);
            // After 29 more seconds near the deer at x 1 it is still pinned; one second later the
            // pin clears, then moves to x 10.
            Expect(1f, 29f);
            Expect(null);
            Expect(10f);
            ZNetScene.instance.Destroy(next.gameObject);
            Expect(null);
            // At x -20 the player is 21 from the deer at 1, outside a 25-wide circle around it, so
            // that deer is pinned again.
            _player.transform.position = new Vector3 { x = -20f };
            Expect(1f);
        }

        [Fact]
        public void UnloadingRemovesPinAndPatches()
        {
            Spawn<Character>("Deer", 10f);
            Load("Deer");
            Step();
            UnityEngine.Object.Destroy(_plugin);
            // Destroying the plugin's object takes its pin away at once, and a later inventory
            // frame draws no controls at all.
            Assert.Empty(Minimap.instance.m_pins);
            ShowInventory();
            Assert.Empty(Engine.Drawn);
        }
    }
}
