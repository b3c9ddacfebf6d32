// Plain stand-in for the Unity engine: objects and components, the frame loop and a recorded immediate-mode GUI.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        /// <summary>
        /// Destruction is immediate here, with OnDestroy sent at once, whereas Unity defers it to
        /// the end of the frame.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            if (Engine.Live.Remove(obj))
            {
                obj.Components.ForEach(component => Engine.Send(component, "OnDestroy"));
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        public string name;
        public Transform transform = new Transform();

        public GameObject(string name)
        {
            this.name = name;
            Engine.Live.Add(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            Components.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class MonoBehaviour : Component
    {
    }

    public sealed class Transform
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x;
        public float z;
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class GUI
    {
        public static bool enabled = true;
    }

    public static class GUILayout
    {
        public static bool Button(string text)
        {
            Engine.Drawn.Add(new KeyValuePair<string, bool>(text, GUI.enabled));
            return GUI.enabled && text == Engine.Click;
        }
    }

    // The frame loop, for the host: a frame takes the key pressed and the control clicked, and records the controls
    // drawn (text, enabled).
    public static class Engine
    {
        internal static readonly List<GameObject> Live = new List<GameObject>();
        public static readonly List<KeyValuePair<string, bool>> Drawn = new List<KeyValuePair<string, bool>>();
        internal static string Key;
        internal static string Click;

        public static void Frame(float time, string click = null, string key = null)
        {
            Time.time = time;
            Click = click;
            Key = key;
            Drawn.Clear();
            SendAll("Update");
            // OnGUI runs once per frame here; Unity calls it several times per frame, once for
            // each GUI event such as layout and repaint.
            SendAll("OnGUI");
        }

        // Destroys every object, as unloading a scene does.
        public static void Reset() => Live.ToList().ForEach(Object.Destroy);

        internal static void Send(Component component, string message)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
        }

        private static void SendAll(string message)
        {
            foreach (var component in Live.ToList().SelectMany(obj => obj.Components.ToList()))
            {
                Send(component, message);
            }
        }
    }
}
