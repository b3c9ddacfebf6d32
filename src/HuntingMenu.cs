/*
 * Draws on the inventory screen, only while it is visible. At first it shows a single Hunting
 * button. Once that is clicked, it shows one button per catalog quarry plus None and Close, and
 * passes the clicked quarry, or null for None, to the plugin's Select. Hiding the inventory closes
 * the menu, so it reopens collapsed.
 */
using UnityEngine;

namespace DadsHunting
{
    // The quarry menu on the inventory screen, opened by its "Hunting" button.
    internal sealed class HuntingMenu : MonoBehaviour
    {
        internal bool IsOpen { get; private set; }

        internal void Close()
        {
            IsOpen = false;
        }

        private void OnGUI()
        {
            if (!InventoryGui.IsVisible())
            {
                Close();
                return;
            }
            if (!IsOpen)
            {
                // The button returns true only in the frame it is clicked, which opens the list
                // from the next draw on.
                IsOpen = GUILayout.Button("Hunting");
                return;
            }

            var plugin = DadsHuntingPlugin.Instance;
            foreach (var quarry in QuarryCatalog.All)
            {
                GUI.enabled = QuarryCatalog.Unlocked(quarry);
                if (GUILayout.Button(quarry.Prefab == plugin.Selection ? "> " + quarry.Name : quarry.Name))
                {
                    plugin.Select(quarry);
                }
            }
            // Crow is last and locked, so without this reset None and Close could be drawn
            // disabled.
            GUI.enabled = true;
            if (GUILayout.Button("None"))
            {
                plugin.Select(null);
            }
            if (GUILayout.Button("Close"))
            {
                Close();
            }
        }
    }
}
