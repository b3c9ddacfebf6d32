/*
 * Fixed list of huntable quarry, with lookup by prefab name and the rule for when one can be
 * chosen.
 */
using System;

namespace DadsHunting
{
    internal static class QuarryCatalog
    {
        /// <summary>
        /// Array order is the menu's button order; one entry's prefab and label differ, so lookups
        /// use the prefab string.
        /// </summary>
        internal static readonly Quarry[] All =
        {
            new Quarry("Deer", "Deer", false),
            new Quarry("Boar", "Boar", false),
            new Quarry("Neck", "Neck", false),
            new Quarry("Seagal", "Seagull", true),
            new Quarry("Crow", "Crow", true),
        };

        internal static Quarry Find(string prefab)
        {
            // Returns the first match, or null when no entry matches, as for a saved "Wolf".
            return Array.Find(All, quarry => quarry.Prefab == prefab);
        }

        // A locked quarry unlocks once the local player has destroyed one.
        internal static bool Unlocked(Quarry quarry)
        {
            var player = Player.m_localPlayer;
            // Only the key's presence counts, not its value; with no local player a locked quarry
            // stays locked.
            return !quarry.Locked
                || player != null && player.m_customData.ContainsKey("DadsHunting.Killed." + quarry.Prefab);
        }
    }
}
