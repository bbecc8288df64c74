// Stand-in for the game engine's object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour): no engine here, just enough for the scripts to run as they would in it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public class Object
    {
        string _name;
        internal bool _destroyed;

        public virtual string name { get { return _name; } set { _name = value; } }

        // A destroyed object equals null, as in the engine.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x._destroyed;
            bool yNull = (object)y == null || y._destroyed;
            if (xNull || yNull) return xNull && yNull;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Plain reference equality here, so a destroyed object is not Equals to null; Unity's
        /// Equals compares as == does.
        /// </summary>
        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Copies a GameObject with its children and components; fields that point inside the copied
        /// tree point into the copy, lists become new lists.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            GameObject go = original as GameObject ?? ((Component)(Object)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyTree(go, null, map);
            copy.name = go.name + "(Clone)";
            foreach (Object o in new List<Object>(map.Values))
            {
                Component c = o as Component;
                if (c == null || c is Transform) continue;
                for (Type t = c.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(c, CopyValue(f.GetValue(c), map));
                    }
                }
                if (c is MonoBehaviour b) PlayerLoop._new.Add(b);
            }
            return (T)map[original];
        }

        static GameObject CopyTree(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject dst = new GameObject(src.name);
            dst._active = src._active;
            dst.transform.position = src.transform.position;
            dst.transform.SetParent(parent);
            map[src] = dst;
            map[src.transform] = dst.transform;
            foreach (Component c in src._components)
            {
                if (c is Transform) continue;
                Component k = (Component)c.MemberwiseClone();
                k.gameObject = dst;
                if (k is MonoBehaviour b)
                {
                    b._awoken = false;
                    b._coroutines = new List<Coroutine>();
                }
                dst._components.Add(k);
                map[c] = k;
            }
            foreach (Transform child in src.transform._children)
            {
                CopyTree(child.gameObject, dst.transform, map);
            }
            return dst;
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (value is Object o) return map.TryGetValue(o, out mapped) ? mapped : o;
            if (value is Delegate d) return d.Target is Object t && map.TryGetValue(t, out mapped) ? Delegate.CreateDelegate(d.GetType(), mapped, d.Method) : d;
            if (value is UnityEventBase e) return e.Copy(v => CopyValue(v, map));
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list) copy.Add(CopyValue(item, map));
                return copy;
            }
            return value;
        }

        /// <summary>
        /// Destroys at once: children first, then OnDestroy on each behaviour that was awoken.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                // A lone component is only flagged: it stays in its GameObject's list and gets no
                // OnDestroy, while Unity calls OnDestroy on an awoken behaviour and removes it at
                // the end of the frame.
                obj._destroyed = true;
                return;
            }
            foreach (Transform child in go.transform._children.ToArray())
            {
                Destroy(child.gameObject);
            }
            go._destroyed = true;
            GameObject.all.Remove(go);
            go.transform.SetParent(null);
            foreach (Component c in go._components)
            {
                c._destroyed = true;
                if (c is MonoBehaviour b)
                {
                    b._coroutines.Clear();
                    if (b._awoken) PlayerLoop.Call(b, "OnDestroy");
                }
            }
        }

        /// <summary>
        /// The live objects of type T (GameObjects or components), in the order they were made.
        /// </summary>
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (GameObject go in GameObject.all)
            {
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (go is T g) found.Add(g);
                foreach (Component c in go._components)
                {
                    if (c is T t) found.Add(t);
                }
            }
            return found.ToArray();
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go._kept = true;
        }
    }

    public sealed class GameObject : Object
    {
        // Every live object, in the order they were made.
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> _components = new List<Component>();
        internal bool _active = true;
        internal bool _kept;
        readonly Transform _transform;

        public GameObject(string name)
        {
            this.name = name;
            // Each object gets a RectTransform here, where Unity gives a plain Transform.
            _transform = new RectTransform();
            _transform.gameObject = this;
            _components.Add(_transform);
            all.Add(this);
        }

        public Transform transform { get { return _transform; } }

        public bool activeSelf { get { return _active; } }

        public bool activeInHierarchy { get { return _active && (_transform.parent == null || _transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            // Only the flag changes; Unity also calls OnEnable or OnDisable on the behaviours.
            _active = value;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in _components)
            {
                if (c is T found) return found;
            }
            return default(T);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            Component c = (Component)Activator.CreateInstance(componentType);
            c.gameObject = this;
            _components.Add(c);
            // Awake waits for the next frame here; Unity calls it inside AddComponent when the
            // object is active.
            if (c is MonoBehaviour b) PlayerLoop._new.Add(b);
            return c;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool _awoken;
        internal List<Coroutine> _coroutines = new List<Coroutine>();

        /// <summary>
        /// Runs the named IEnumerator method up to its first yield; the frames step it on.
        /// </summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            Coroutine c = new Coroutine(methodName, (IEnumerator)m.Invoke(this, null));
            _coroutines.Add(c);
            c.Step(0);
            return c;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in _coroutines)
            {
                if (c._name == methodName) c._done = true;
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in _coroutines)
            {
                c._done = true;
            }
        }
    }
}
