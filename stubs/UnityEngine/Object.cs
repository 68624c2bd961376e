// Stand-in for Unity (Object, GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject): a plain replacement so the game's scripts build and run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None }

    public class Object
    {
        static int ids;
        int id = ++ids;
        string objName = "";
        internal bool dead;

        public virtual string name { get => objName; set => objName = value; }
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override bool Equals(object o) => o is Object x ? this == x : o == null && dead;
        public override int GetHashCode() => id;

        // A destroyed object equals null, as in Unity.
        public static bool operator ==(Object a, Object b)
        {
            bool an = (object)a == null || a.dead, bn = (object)b == null || b.dead;
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => o != null;

        internal Object Copy()
        {
            var o = (Object)MemberwiseClone();
            o.id = ++ids;
            return o;
        }

        // Clones a GameObject's whole tree under parent; fields of the clones that point into the original tree are pointed at the copies.
        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            // Only a GameObject can be cloned here: a Component makes src null and the call
            // throws, while Unity clones the component's whole GameObject and returns the matching
            // copy.
            var src = original as GameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var comps = new List<Component>();
            GameObject g = CloneTree(src, parent, map, comps);
            g.name = src.name + "(Clone)";
            foreach (Component k in comps)
            {
                for (Type t = k.GetType(); t != typeof(Object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        f.SetValue(k, Remap(f.GetValue(k), map));
                    }
                }
            }
            if (g.live)
            {
                g.SetLive(true);
            }
            return (T)map[original];
        }

        static object Remap(object v, Dictionary<object, object> map)
        {
            switch (v)
            {
                case Delegate _:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out object n) ? n : o;
                case Array a:
                    var c = (Array)a.Clone();
                    for (int i = 0; i < c.Length; i++)
                    {
                        c.SetValue(Remap(c.GetValue(i), map), i);
                    }
                    return c;
                case IList l when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var k = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object e in l)
                    {
                        k.Add(Remap(e, map));
                    }
                    return k;
            }
            // Any other reference, such as an instance of a plain serializable class, stays shared
            // between original and clone; Unity gives the clone its own copy of serialized nested
            // objects.
            return v;
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map, List<Component> comps)
        {
            var g = new GameObject(src.name, true) { activeSelf = src.activeSelf, tag = src.tag, layer = src.layer };
            Transform t = g.transform, s = src.transform;
            map[src] = g;
            map[s] = t;
            t.localPosition = s.localPosition;
            t.localRotation = s.localRotation;
            t.localScale = s.localScale;
            if (parent != null)
            {
                t.parentField = parent;
                parent.children.Add(t);
            }
            foreach (Component c in src.components.Where(c => !(c is Transform)))
            {
                // The copy carries every field, private and unserialized ones included, while
                // Unity copies only serialized fields and leaves the rest at their initial values.
                var k = (Component)c.Copy();
                if (k is Behaviour b)
                {
                    b.woke = b.began = b.running = false;
                }
                g.components.Add(k);
                map[c] = k;
                comps.Add(k);
            }
            foreach (Transform ch in s.children)
            {
                CloneTree(ch.gameObject, t, map, comps);
            }
            return g;
        }

        // Destroy takes effect at the end of the frame (after t seconds), as in Unity.
        public static void Destroy(Object obj, float t = 0)
        {
            if (obj)
            {
                HostLoop.destroys.Add((obj, Time.time + t));
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj is GameObject g)
            {
                g.Kill();
            }
            else if (obj is Component c)
            {
                // A Transform is silently kept; Unity also refuses to destroy one but reports an
                // error.
                if (!(c is Transform))
                {
                    c.Kill();
                }
            }
            else if (obj)
            {
                obj.dead = true;
            }
        }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            GameObject.scene.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();

        public static T FindAnyObjectByType<T>() where T : Object => FindObjectsByType<T>(FindObjectsSortMode.None).FirstOrDefault();
        /// <summary>
        /// This gives the same result as FindAnyObjectByType, in scene order, whereas Unity's
        /// FindFirstObjectByType picks the object with the lowest instance ID.
        /// </summary>
        public static T FindFirstObjectByType<T>() where T : Object => FindAnyObjectByType<T>();
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> scene = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal bool inScene;
        public string tag = "Untagged";
        public int layer;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            this.inScene = inScene;
            if (inScene)
            {
                scene.Add(this);
            }
        }

        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool live => inScene && !dead && activeInHierarchy;
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelf != value)
            {
                bool was = live;
                activeSelf = value;
                if (live != was)
                {
                    SetLive(!was);
                }
            }
        }

        // Called when the object becomes active or inactive in the scene: Awake/OnEnable or OnDisable down the tree.
        internal void SetLive(bool on)
        {
            foreach (Behaviour b in components.OfType<Behaviour>().ToArray())
            {
                if (on)
                {
                    b.Wake();
                }
                else
                {
                    b.Sleep();
                }
            }
            foreach (Transform c in transform.children.ToArray())
            {
                if (c.gameObject.activeSelf)
                {
                    c.gameObject.SetLive(on);
                }
            }
        }

        internal void Kill()
        {
            if (dead)
            {
                return;
            }
            if (live)
            {
                SetLive(false);
            }
            foreach (Transform c in transform.children.ToArray())
            {
                c.gameObject.Kill();
            }
            transform.parent?.children.Remove(transform);
            foreach (Component c in components.ToArray())
            {
                c.Kill();
            }
            scene.Remove(this);
            dead = true;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (c is Behaviour b && live)
            {
                b.Wake();
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var l = new List<T>();
            Collect(l, includeInactive);
            return l.ToArray();
        }

        void Collect<T>(List<T> l, bool all)
        {
            if (all || activeInHierarchy)
            {
                l.AddRange(components.OfType<T>());
                foreach (Transform c in transform.children)
                {
                    c.gameObject.Collect(l, all);
                }
            }
        }

        public T[] GetComponentsInParent<T>(bool includeInactive)
        {
            var l = new List<T>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    l.AddRange(t.gameObject.components.OfType<T>());
                }
            }
            return l.ToArray();
        }

        // Calls the method by name (any visibility) on every MonoBehaviour of this object, enabled or not.
        public void SendMessage(string methodName, object value)
        {
            foreach (MonoBehaviour m in components.OfType<MonoBehaviour>().ToArray())
            {
                if (!m.dead)
                {
                    HostLoop.Call(m, methodName, value == null ? new object[0] : new[] { value });
                }
            }
        }

        public static GameObject Find(string name) => scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
        /// <summary>
        /// An undefined tag just finds nothing here, unlike Unity, which throws for a tag missing
        /// from its tag list.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => scene.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public string tag { get => gameObject.tag; set => gameObject.tag = value; }
        public bool CompareTag(string tag) => gameObject.tag == tag;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>(false);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);
        public T[] GetComponentsInParent<T>() => gameObject.GetComponentsInParent<T>(false);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);

        internal virtual void Kill()
        {
            gameObject.components.Remove(this);
            dead = true;
        }
    }

    public class Behaviour : Component
    {
        bool en = true;
        internal bool woke, began, running;

        public bool enabled
        {
            get => en;
            set
            {
                en = value;
                if (woke && running != value && gameObject.live)
                {
                    running = value;
                    HostLoop.Call(this, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal void Wake()
        {
            if (!woke)
            {
                woke = true;
                HostLoop.behaviours.Add(this);
                HostLoop.Call(this, "Awake");
            }
            if (en && !running && gameObject.live)
            {
                running = true;
                HostLoop.Call(this, "OnEnable");
            }
        }

        internal void Sleep()
        {
            if (running)
            {
                running = false;
                HostLoop.Call(this, "OnDisable");
            }
            (this as MonoBehaviour)?.StopAllCoroutines();
        }

        internal override void Kill()
        {
            Sleep();
            if (woke)
            {
                HostLoop.Call(this, "OnDestroy");
            }
            (this as MonoBehaviour)?.CancelInvoke();
            HostLoop.behaviours.Remove(this);
            base.Kill();
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.live)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return HostLoop.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }

        public void StopAllCoroutines() => HostLoop.coroutines.ForEach(c => c.done |= ReferenceEquals(c.owner, this));
        public void Invoke(string methodName, float time) => HostLoop.invokes.Add((this, methodName, Time.time + time));
        public void CancelInvoke() => HostLoop.invokes.RemoveAll(i => ReferenceEquals(i.owner, this));
        public void CancelInvoke(string methodName) => HostLoop.invokes.RemoveAll(i => ReferenceEquals(i.owner, this) && i.name == methodName);
        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>
    /// Nothing is defined here, so Unity's CreateInstance and the Awake and OnEnable calls Unity
    /// makes on a ScriptableObject are absent.
    /// </summary>
    public class ScriptableObject : Object
    {
    }
}
