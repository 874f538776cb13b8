// A stand-in of the Unity engine, so the scripts in src/ build and run outside Unity. It holds only
// the members that src/, the host and UserInterfaceSystem call; the host plays the Unity player's part.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine {

    public class Object {
        public string name;

        /// <summary>
        /// Copies the original's whole GameObject with its children and components. References that
        /// point inside the copied hierarchy point at the copies; lists, events and other plain
        /// objects are copied too, so each copy has its own.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object {
            // Unlike Unity, which deserializes only serialized fields into the copy, renames it
            // with "(Clone)" and calls Awake at once, this stub copies every field, private ones
            // too, keeps the name and leaves Awake to the host.
            GameObject root = original as GameObject ?? ((Component)(Object)original).gameObject;
            var copies = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            MapHierarchy(root, copies);
            foreach (object copy in copies.Values.ToList()) {
                CopyFields(copy, copies);
            }
            GameObject rootCopy = (GameObject)copies[root];
            rootCopy.transform.parent = null;
            rootCopy.transform.SetParent(parent);
            return (T)copies[original];
        }

        /// <summary>
        /// This stub acts at once and only unparents a GameObject, which stays alive with its
        /// components, and a root object stays in the host's list. Unity destroys the object at the
        /// end of the frame.
        /// </summary>
        public static void Destroy(Object obj) {
            if (obj is GameObject gameObject) {
                gameObject.transform.SetParent(null);
            } else if (obj is Component component) {
                component.gameObject.components.Remove(component);
            }
        }

        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        static void MapHierarchy(GameObject gameObject, Dictionary<object, object> copies) {
            copies[gameObject] = memberwiseClone.Invoke(gameObject, null);
            foreach (Component component in gameObject.components) {
                copies[component] = memberwiseClone.Invoke(component, null);
            }
            foreach (Transform child in gameObject.transform.children) {
                MapHierarchy(child.gameObject, copies);
            }
        }

        static void CopyFields(object copy, Dictionary<object, object> copies) {
            if (copy is Array array) {
                for (int i = 0; i < array.Length; i++) {
                    array.SetValue(CopyValue(array.GetValue(i), copies), i);
                }
                return;
            }
            for (Type type = copy.GetType(); type != null; type = type.BaseType) {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    field.SetValue(copy, CopyValue(field.GetValue(copy), copies));
                }
            }
        }

        static object CopyValue(object value, Dictionary<object, object> copies) {
            if (value == null || value is string || value is Delegate || value.GetType().IsValueType) {
                return value;
            }
            if (copies.TryGetValue(value, out object copy)) {
                return copy;
            }
            if (value is Object) {
                // Outside the copied hierarchy, such as a system or a sprite: shared.
                return value;
            }
            copy = memberwiseClone.Invoke(value, null);
            copies[value] = copy;
            CopyFields(copy, copies);
            return copy;
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
    }

    /// <summary>
    /// The host calls Awake, Start and Update on each one active in the hierarchy.
    /// </summary>
    public class MonoBehaviour : Component {
    }

    public class GameObject : Object {
        internal List<Component> components = new List<Component>();
        bool active = true;

        public Transform transform { get; private set; }

        public GameObject(string name) {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public bool activeSelf { get { return active; } }

        public void SetActive(bool value) {
            active = value;
        }

        public T AddComponent<T>() where T : Component, new() {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }
    }

    public class Transform : Component {
        public Vector3 eulerAngles;
        public Transform parent { get; internal set; }
        internal List<Transform> children = new List<Transform>();

        public void SetParent(Transform newParent) {
            if (parent != null) {
                parent.children.Remove(this);
            }
            parent = newParent;
            if (parent != null) {
                parent.children.Add(this);
            }
        }
    }

    public struct Vector3 {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) {
            return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        }
    }

    public class Sprite : Object {
    }

    public static class Time {
        /// <summary>
        /// Set by the host each frame.
        /// </summary>
        public static float deltaTime;
    }

    public static class Input {
        /// <summary>
        /// Set by the host: true for the one frame after a typed line.
        /// </summary>
        public static bool anyKeyDown;
    }

    public static class Mathf {
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }

        /// <summary>
        /// Halves round to the nearest even integer.
        /// </summary>
        public static int RoundToInt(float f) { return (int)Math.Round(f, MidpointRounding.ToEven); }

        /// <summary>
        /// Runs t up from 0 to length and back down, and repeats.
        /// </summary>
        public static float PingPong(float t, float length) {
            float phase = t % (2.0f * length);
            return phase <= length ? phase : 2.0f * length - phase;
        }

        public static float Lerp(float a, float b, float t) {
            return a + (b - a) * Math.Clamp(t, 0.0f, 1.0f);
        }

        /// <summary>
        /// 2-D gradient noise in 0..1: each grid corner hashes to a unit gradient, and the corner
        /// dot products are blended with a smooth fade.
        /// </summary>
        public static float PerlinNoise(float x, float y) {
            int x0 = FloorToInt(x);
            int y0 = FloorToInt(y);
            float fx = x - x0;
            float fy = y - y0;
            float u = Fade(fx);
            float v = Fade(fy);
            float bottom = Lerp(Gradient(x0, y0, fx, fy), Gradient(x0 + 1, y0, fx - 1, fy), u);
            float top = Lerp(Gradient(x0, y0 + 1, fx, fy - 1), Gradient(x0 + 1, y0 + 1, fx - 1, fy - 1), u);
            return Math.Clamp(0.5f + Lerp(bottom, top, v) * 0.70710678f, 0.0f, 1.0f);
        }

        static float Fade(float t) {
            return t * t * t * (t * (t * 6 - 15) + 10);
        }

        static float Gradient(int ix, int iy, float dx, float dy) {
            uint h = unchecked((uint)(ix * 374761393 + iy * 668265263));
            h = unchecked((h ^ (h >> 13)) * 1274126177u);
            double angle = (h ^ (h >> 16)) % 3600 * Math.PI / 1800.0;
            return (float)(Math.Cos(angle) * dx + Math.Sin(angle) * dy);
        }
    }

    public static class Random {
        static System.Random random = new System.Random();

        public static void InitState(int seed) {
            random = new System.Random(seed);
        }

        /// <summary>
        /// The maximum is excluded; an empty range gives the minimum.
        /// </summary>
        public static int Range(int minInclusive, int maxExclusive) {
            return minInclusive >= maxExclusive ? minInclusive : random.Next(minInclusive, maxExclusive);
        }
    }

    public static class Debug {
        public static void LogError(object message) {
            Console.Error.WriteLine(message);
        }

        /// <summary>
        /// This stub ignores the context, which Unity uses to link the message to that object in
        /// the editor.
        /// </summary>
        public static void LogError(object message, Object context) {
            LogError(message);
        }
    }

    public static class JsonUtility {
        /// <summary>
        /// Newtonsoft also sets public properties and follows its own rules, unlike Unity's
        /// JsonUtility, which fills only serializable fields.
        /// </summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite) {
            Newtonsoft.Json.JsonConvert.PopulateObject(json, objectToOverwrite);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute {
        public HeaderAttribute(string header) {}
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute {
        public TooltipAttribute(string tooltip) {}
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class TextAreaAttribute : Attribute {
    }
}

namespace UnityEngine.Events {

    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) {
            listeners.Add(call);
        }

        public void Invoke() {
            foreach (UnityAction call in listeners.ToArray()) {
                call();
            }
        }
    }

    public class UnityEvent<T0> {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) {
            listeners.Add(call);
        }

        public void Invoke(T0 arg0) {
            foreach (UnityAction<T0> call in listeners.ToArray()) {
                call(arg0);
            }
        }
    }
}
