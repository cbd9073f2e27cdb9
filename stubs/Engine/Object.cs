// Stand-in for Unity: objects, game objects, components, behaviours and Instantiate/Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }

    public class Object
    {
        [NonSerialized] internal bool m_Destroyed;
        [NonSerialized] string m_Name;
        public virtual string name { get => m_Name; set => m_Name = value; }

        // A destroyed object compares equal to null, as in Unity.
        static Object Alive(Object o) => o is null || o.m_Destroyed ? null : o;
        public static bool operator ==(Object a, Object b) => ReferenceEquals(Alive(a), Alive(b));
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o) != null;
        /// <summary>
        /// Equals compares references only, so a destroyed object does not Equals(null) here,
        /// whereas Unity's Equals treats a destroyed object as equal to null, as == does.
        /// </summary>
        public override bool Equals(object other) => ReferenceEquals(this, other);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Gives only the name, while Unity's ToString adds the type in parentheses after it.
        /// </summary>
        public override string ToString() => name;

        public static void Destroy(Object obj) => Engine.DestroyAtEndOfFrame(obj);

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null)
            where T : Object
        {
            return Clone(original, parent, t =>
            {
                t.position = position;
                t.rotation = rotation;
            });
        }

        static T Clone<T>(T original, Transform parent, Action<Transform> place = null) where T : Object
        {
            var source = original is Component c ? c.gameObject : (GameObject)(Object)original;
            var map = new Dictionary<object, object>();
            var clone = CloneHierarchy(source, map);
            clone.name = source.name + "(Clone)";
            if (parent != null) clone.transform.SetParent(parent, false);
            place?.Invoke(clone.transform);
            foreach (var pair in map.ToList())
                if (pair.Key is Component from && from is not Transform) CopyFields(from, (Component)pair.Value, map);
            Engine.Awaken(clone);
            return (T)map[original];
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.transform is RectTransform ? typeof(RectTransform) : null);
            clone.m_ActiveSelf = source.m_ActiveSelf;
            clone.tag = source.tag;
            clone.transform.m_LocalPosition = source.transform.m_LocalPosition;
            clone.transform.m_LocalRotation = source.transform.m_LocalRotation;
            clone.transform.m_LocalScale = source.transform.m_LocalScale;
            map[source] = clone;
            map[source.transform] = clone.transform;
            foreach (var component in source.m_Components)
            {
                if (component is Transform) continue;
                map[component] = clone.AddComponentUnawakened(component.GetType());
            }
            foreach (var child in source.transform.m_Children)
                CloneHierarchy(child.gameObject, map).transform.SetParent(clone.transform, false);
            return clone;
        }

        static readonly Dictionary<Type, FieldInfo[]> s_Fields = new();

        // Public and [SerializeField] fields of scripts, and the settings of the stand-in's own
        // components, are copied as Unity serializes them; the rest keep their initialisers.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
            {
                var ownType = t.Assembly == typeof(Object).Assembly;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                              BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly && !ownType) continue;
                    if (ownType || f.IsPublic || f.IsDefined(typeof(SerializeField))) list.Add(f);
                }
            }
            return s_Fields[type] = list.ToArray();
        }

        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            foreach (var field in SerializedFields(from.GetType()))
            {
                var value = field.GetValue(from);
                if (IsKeptFresh(value)) continue;
                field.SetValue(to, CopyValue(value, map));
            }
        }

        /// <summary>
        /// UnityEvent fields are left at the clone's initialiser, so persistent listeners are not
        /// copied, unlike Unity, which serializes UnityEvents into the clone.
        /// </summary>
        static bool IsKeptFresh(object value) =>
            value is Events.UnityEventBase || value is Unity.Netcode.NetworkVariableBase;

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string: return value;
                case Array array:
                {
                    var copy = (Array)array.Clone();
                    for (var i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType:
                {
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
                }
            }
            var type = value.GetType();
            // An instance of a class not marked [Serializable] is shared by reference with the
            // clone, whereas Unity does not serialize it and the clone keeps its initialiser.
            if (type.IsValueType || !type.IsSerializable) return value;
            var instance = Activator.CreateInstance(type);
            CopyFields(value, instance, map);
            return instance;
        }
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> m_Components = new();
        [NonSerialized] internal bool m_ActiveSelf = true;
        [NonSerialized] internal bool m_IsAsset;
        public string tag = "Untagged";
        public Transform transform { get; }

        public GameObject() : this("GameObject") { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            transform = components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            transform.m_GameObject = this;
            m_Components.Add(transform);
            foreach (var type in components)
                if (type != null && type != typeof(RectTransform)) AddComponent(type);
        }

        public GameObject gameObject => this;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool isAsset => transform.root.gameObject.m_IsAsset;

        public void SetActive(bool value)
        {
            if (value == m_ActiveSelf) return;
            var before = Engine.ActiveBehaviours(this);
            m_ActiveSelf = value;
            Engine.ActivationChanged(this, before);
        }

        /// <summary>
        /// An undefined tag just compares unequal here, while Unity reports an error for a tag that
        /// is not defined.
        /// </summary>
        public bool CompareTag(string value) => tag == value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = AddComponentUnawakened(type);
            Engine.Awaken(component);
            return component;
        }

        internal Component AddComponentUnawakened(Type type)
        {
            // [RequireComponent] is not followed here, while Unity adds the required components
            // along with this one.
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = this;
            m_Components.Add(component);
            Engine.Register(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)m_Components.FirstOrDefault(c => c is T && !c.m_Destroyed);

        public T GetComponentInChildren<T>(bool includeInactive = false) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.ToArray();
        }

        static void Collect<T>(GameObject gameObject, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !gameObject.activeInHierarchy) return;
            found.AddRange(gameObject.m_Components.Where(c => !c.m_Destroyed).OfType<T>());
            foreach (var child in gameObject.transform.m_Children) Collect(child.gameObject, found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too, while Unity's GetComponentInParent() skips
            // inactive GameObjects unless includeInactive is passed.
            for (var t = transform; t != null; t = t.parent)
            {
                var component = t.gameObject.GetComponent<T>();
                if (component != null) return component;
            }
            return default;
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        [NonSerialized] internal bool m_Awoken;
        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;
        public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
        public string tag { get => m_GameObject.tag; set => m_GameObject.tag = value; }
        public bool CompareTag(string value) => m_GameObject.CompareTag(value);
        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();

        // Hooks for the stand-in's own components: after Awake, and just before destruction.
        internal virtual void OnEngineAwake() { }
        internal virtual void OnEngineDestroy() { }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (value == m_Enabled) return;
                var wasActive = isActiveAndEnabled;
                m_Enabled = value;
                Engine.EnabledChanged(this, wasActive);
            }
        }
        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject.activeInHierarchy;
    }

    public class Coroutine
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal object m_Wait;
        internal int m_YieldFrame;
        internal double m_ResumeAt;
        internal bool m_Done;
        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { m_Owner = owner; m_Routine = routine; }
    }

    public class YieldInstruction { }
    public class WaitForFixedUpdate : YieldInstruction { }
    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) => m_Seconds = seconds;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool m_Started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);
        /// <summary>
        /// Stops coroutines running this enumerator on any behaviour, while Unity's StopCoroutine
        /// stops only those started on this MonoBehaviour.
        /// </summary>
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(c => c.m_Routine == routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(c => c.m_Owner == this);
    }
}
