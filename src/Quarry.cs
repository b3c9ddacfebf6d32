/*
 * Immutable entry pairing a prefab name with its button label and whether a kill must unlock it.
 */
namespace DadsHunting
{
    internal sealed class Quarry
    {
        public Quarry(string prefab, string name, bool locked)
        {
            Prefab = prefab;
            Name = name;
            Locked = locked;
        }

        public string Prefab { get; }
        public string Name { get; }
        public bool Locked { get; }
    }
}
