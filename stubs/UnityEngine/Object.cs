// Stand-in for the engine's objects (Unity): a plain hierarchy of game objects and components with
// Awake/OnDestroy, destroyed objects that equal null, and Instantiate copying a whole tree. No
// scene, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public class Object
    {
        internal bool destroyed;
        private string _name = "";

        public virtual string name { get { return _name; } set { _name = value; } }
        public HideFlags hideFlags { get; set; }

        static bool Alive(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        // As in the engine: a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            if (!Alive(a) || !Alive(b)) return !Alive(a) && !Alive(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object o ? this == o : other == null && !Alive(this);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void DestroyImmediate(Object o)
        {
            if (!Alive(o)) return;
            if (o is Component c)
            {
                if (c is Transform) throw new InvalidOperationException("Can't destroy Transform component.");
                c.gameObject.components.Remove(c);
                c.destroyed = true;
                Call(c, "OnDestroy");
                return;
            }
            GameObject go = (GameObject)o;
            go.transform.SetParent(null, true);
            foreach (GameObject child in go.transform.Cast<Transform>().Select(t => t.gameObject).ToList())
                DestroyImmediate(child);
            go.destroyed = true;
            foreach (Component comp in go.components.ToList())
            {
                comp.destroyed = true;
                Call(comp, "OnDestroy");
            }
        }

        // Runs an engine message (Awake, OnDestroy) declared anywhere in the component's class chain.
        internal static void Call(Component c, string message)
        {
            for (Type t = c.GetType(); t != null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
                    | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) { m.Invoke(c, null); return; }
            }
        }

        /// <summary>
        /// In this stub the copy keeps the source's name and no Awake runs on its components. Unity
        /// appends "(Clone)" to the name and awakes the components of an active copy.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            GameObject source = original as GameObject ?? ((Component)(Object)original).gameObject;
            // Every object and component of the tree gets its copy; references into the tree are
            // then pointed at the copies, and events start empty.
            var map = new Dictionary<object, object>();
            foreach (Transform t in source.GetComponentsInChildren<Transform>(true))
            {
                map[t.gameObject] = t.gameObject.MemberwiseClone();
                foreach (Component c in t.gameObject.components) map[c] = c.MemberwiseClone();
            }
            foreach (object copy in map.Values.ToList())
                for (Type t = copy.GetType(); t != null; t = t.BaseType)
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public
                        | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        f.SetValue(copy, Remap(f.GetValue(copy), f.FieldType, map));
            GameObject root = (GameObject)map[source];
            root.transform.parentField = null;
            root.transform.SetParent(parent, false);
            return original is GameObject ? (T)(Object)root : (T)map[original];
        }

        static object Remap(object value, Type type, Dictionary<object, object> map)
        {
            if (value == null) return null;
            if (value is UnityEventBase) return Activator.CreateInstance(value.GetType());
            if (map.TryGetValue(value, out object copy)) return copy;
            if (value is IList list && !(value is Array))
            {
                IList fresh = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) fresh.Add(item != null && map.TryGetValue(item, out object c) ? c : item);
                return fresh;
            }
            return value;
        }
    }

    public sealed class GameObject : Object
    {
        internal List<Component> components = new List<Component>();
        internal bool active = true;

        public Transform transform { get; private set; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            transform = (Transform)AddComponent(types.Contains(typeof(RectTransform)) ? typeof(RectTransform) : typeof(Transform));
            foreach (Type t in types)
                if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObjectField = this;
            components.Add(c);
            // Awake runs here as soon as the component is added, even on an inactive object. Unity
            // waits until the object is active in the hierarchy.
            Call(c, "Awake");
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            return components.FirstOrDefault(type.IsInstanceOfType);
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            if (includeInactive || activeInHierarchy) Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !go.active) return;
            found.AddRange(go.components.OfType<T>());
            foreach (Transform child in go.transform) Collect(child.gameObject, found, includeInactive);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        /// <summary>
        /// This stub only flips the flag. Unity also sends OnEnable or OnDisable, and it sends
        /// Awake to components that have not been awakened yet.
        /// </summary>
        public void SetActive(bool value)
        {
            active = value;
        }
    }

    public class Component : Object
    {
        internal GameObject gameObjectField;

        public GameObject gameObject { get { return gameObjectField; } }
        public Transform transform { get { return gameObjectField.transform; } }
        public override string name { get { return gameObjectField.name; } set { gameObjectField.name = value; } }

        public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
    }

    public class MonoBehaviour : Component
    {
    }
}
