/*
 * Sets up a minimal game scene with the plugin loaded and two deer spawned. It then runs three
 * frames that click Hunting, click Deer, and click nothing. Last, it prints the config file
 * written at load, the saved selection and each map pin.
 */
using System;
using System.IO;
using UnityEngine;

namespace DadsHunting
{
    internal static class Program
    {
        private static void Main()
        {
            // As the mod loader does: the plugin's Awake binds its settings and patches the game.
            new GameObject("BepInEx").AddComponent<DadsHuntingPlugin>();
            // Spawn and Destroy reach ZDOMan.instance and ZNetScene.instance, so these must be
            // assigned before any deer is spawned.
            ZDOMan.instance = new ZDOMan();
            ZNetScene.instance = new ZNetScene();
            ZoneSystem.instance = new ZoneSystem();
            Minimap.instance = new Minimap();
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            ZNetScene.instance.Spawn<Character>("Deer", new Vector3 { x = 30f, z = 40f });
            ZNetScene.instance.Spawn<Character>("Deer", new Vector3 { x = 10f, z = 20f });
            // Without a visible inventory, HuntingMenu closes itself on every frame and draws
            // nothing to click.
            new GameObject("InventoryGui").AddComponent<InventoryGui>().Show();
            foreach (var click in new[] { "Hunting", "Deer", null })
            {
                // Each frame moves the clock on one second; the null entry gives one frame with no
                // click.
                Engine.Frame(Time.time + 1f, click);
            }

            Console.Write(File.ReadAllText("BepInEx/config/" + DadsHuntingPlugin.Guid + ".cfg"));
            Console.WriteLine("Selection: " + Player.m_localPlayer.m_customData["DadsHunting.SelectedQuarry"]);
            foreach (var pin in Minimap.instance.m_pins)
            {
                Console.WriteLine($"Pin: x {pin.m_pos.x}, z {pin.m_pos.z}, world size {pin.m_worldSize}");
            }
        }
    }
}
