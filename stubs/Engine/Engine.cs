// Stand-in for Unity: the player loop that the engine runs (object life, messages, coroutines,
// frames). The start program and the tests drive it; the scripts never call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        static readonly List<Component> s_Components = new();
        static readonly List<Coroutine> s_Coroutines = new();
        static readonly List<Object> s_ToDestroy = new();
        static readonly Dictionary<(Type, string), MethodInfo> s_Messages = new();
        static bool s_Loading;

        /// <summary>Runs at the head of each frame (the netcode reads what arrived) and at its end.</summary>
        public static event Action onFrameStart, onFrameEnd, onReset;

        /// <summary>Builds a scene: nothing wakes until the build is done, as when Unity loads a scene.</summary>
        public static void LoadScene(Action build)
        {
            s_Loading = true;
            try { build(); }
            finally { s_Loading = false; }
            foreach (var component in s_Components.ToList())
                if (!component.gameObject.isAsset && component.gameObject.activeInHierarchy) Activate(component, false);
        }

        /// <summary>Marks an object as a prefab asset: it is only cloned, never run or found.</summary>
        public static GameObject Prefab(GameObject gameObject)
        {
            gameObject.m_IsAsset = true;
            return gameObject;
        }

        /// <summary>Ends the scene: the network shuts down and every object is destroyed at once.</summary>
        public static void Reset()
        {
            onReset?.Invoke();
            foreach (var component in s_Components.ToList())
                if (component.transform.parent == null) s_ToDestroy.Add(component.gameObject);
            DestroyPending();
            s_Components.Clear();
            s_Coroutines.Clear();
            Time.Reset();
            Input.EndFrame();
        }

        public static IEnumerable<T> Live<T>() =>
            s_Components.Where(c => c is T && !c.m_Destroyed && !c.gameObject.isAsset).Cast<T>();

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            onFrameStart?.Invoke();
            Physics.Step();
            ResumeCoroutines(fixedStep: true);
            // Each step sends Start and Update only. Unity also sends FixedUpdate at its fixed
            // rate and LateUpdate after Update; this stub sends neither.
            var running = Live<MonoBehaviour>().Where(b => b.isActiveAndEnabled).ToList();
            foreach (var behaviour in running)
            {
                if (behaviour.m_Started || !behaviour.isActiveAndEnabled) continue;
                behaviour.m_Started = true;
                Send(behaviour, "Start");
            }
            foreach (var behaviour in running)
                if (behaviour.m_Started && behaviour.isActiveAndEnabled && !IsBeingDestroyed(behaviour)) Send(behaviour, "Update");
            ResumeCoroutines(fixedStep: false);
            Animations.ParentConstraint.EvaluateAll();
            AudioSource.Tick(deltaTime);
            ParticleSystem.Tick(deltaTime);
            onFrameEnd?.Invoke();
            DestroyPending();
            Input.EndFrame();
        }

        internal static void Register(Component component) => s_Components.Add(component);

        internal static void Awaken(GameObject gameObject)
        {
            if (s_Loading || gameObject.isAsset || !gameObject.activeInHierarchy) return;
            foreach (var component in gameObject.GetComponentsInChildren<Component>()) Activate(component, false);
        }

        internal static void Awaken(Component component)
        {
            if (!s_Loading && !component.gameObject.isAsset && component.gameObject.activeInHierarchy)
                Activate(component, false);
        }

        static void Activate(Component component, bool wasActive)
        {
            if (!component.m_Awoken)
            {
                component.m_Awoken = true;
                Send(component, "Awake");
                component.OnEngineAwake();
            }
            if (component is Behaviour behaviour && behaviour.isActiveAndEnabled && !wasActive) Send(component, "OnEnable");
        }

        internal static HashSet<Behaviour> ActiveBehaviours(GameObject gameObject) =>
            gameObject.GetComponentsInChildren<Behaviour>(true).Where(b => b.isActiveAndEnabled).ToHashSet();

        internal static void ActivationChanged(GameObject gameObject, HashSet<Behaviour> before)
        {
            if (s_Loading || gameObject.isAsset) return;
            foreach (var component in gameObject.GetComponentsInChildren<Component>(true))
            {
                var wasActive = component is Behaviour b && before.Contains(b);
                if (component.gameObject.activeInHierarchy) Activate(component, wasActive);
                else if (wasActive) Send(component, "OnDisable");
            }
        }

        internal static void EnabledChanged(Behaviour behaviour, bool wasActive)
        {
            if (s_Loading || behaviour.gameObject.isAsset || !behaviour.m_Awoken) return;
            if (behaviour.isActiveAndEnabled && !wasActive) Send(behaviour, "OnEnable");
            else if (wasActive && !behaviour.isActiveAndEnabled) Send(behaviour, "OnDisable");
        }

        /// <summary>Calls a Unity message on a script if it declares it, writing out what it throws.</summary>
        internal static void Send(Component component, string message, object argument = null)
        {
            if (component is not MonoBehaviour || component.m_Destroyed) return;
            var type = component.GetType();
            if (!s_Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                                                  BindingFlags.DeclaredOnly);
                s_Messages[(type, message)] = method;
            }
            if (method == null) return;
            try
            {
                method.Invoke(component, method.GetParameters().Length == 0 ? null : new[] { argument });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        /// <summary>Sends a message to every script on an object, as Unity does for physics events.</summary>
        internal static void SendToObject(GameObject gameObject, string message, object argument = null)
        {
            foreach (var component in gameObject.m_Components.ToList()) Send(component, message, argument);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            s_Coroutines.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (var coroutine in s_Coroutines.Where(which)) coroutine.m_Done = true;
        }

        static void Advance(Coroutine coroutine)
        {
            try
            {
                if (!coroutine.m_Routine.MoveNext())
                {
                    coroutine.m_Done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                coroutine.m_Done = true;
                Debug.LogException(e);
                return;
            }
            coroutine.m_Wait = coroutine.m_Routine.Current;
            coroutine.m_YieldFrame = Time.frameCount;
            if (coroutine.m_Wait is WaitForSeconds wait) coroutine.m_ResumeAt = Time.timeAsDouble + wait.m_Seconds;
        }

        static void ResumeCoroutines(bool fixedStep)
        {
            foreach (var coroutine in s_Coroutines.ToList())
            {
                // A coroutine stops with its object, and resumes no earlier than the next frame.
                if (coroutine.m_Owner.m_Destroyed || !coroutine.m_Owner.gameObject.activeInHierarchy) coroutine.m_Done = true;
                if (coroutine.m_Done || coroutine.m_YieldFrame >= Time.frameCount) continue;
                // Any yielded value other than WaitForFixedUpdate or WaitForSeconds resumes on the
                // next frame after Update, so a yielded Coroutine is not waited on until it
                // finishes, unlike in Unity.
                if (coroutine.m_Wait is WaitForFixedUpdate != fixedStep) continue;
                if (coroutine.m_Wait is WaitForSeconds && Time.timeAsDouble < coroutine.m_ResumeAt - 1e-6) continue;
                Advance(coroutine);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void DestroyAtEndOfFrame(Object obj)
        {
            if (obj is not null && !s_ToDestroy.Contains(obj)) s_ToDestroy.Add(obj);
        }

        static bool IsBeingDestroyed(Component component)
        {
            if (s_ToDestroy.Count == 0) return false;
            if (s_ToDestroy.Contains(component)) return true;
            for (var t = component.transform; t != null; t = t.parent)
                if (s_ToDestroy.Contains(t.gameObject)) return true;
            return false;
        }

        static void DestroyPending()
        {
            while (s_ToDestroy.Count > 0)
            {
                var batch = s_ToDestroy.ToList();
                s_ToDestroy.Clear();
                foreach (var obj in batch) DestroyNow(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            var gameObject = obj as GameObject;
            var components = gameObject != null
                ? gameObject.GetComponentsInChildren<Component>(true)
                : new[] { (Component)obj };
            foreach (var component in components) component.OnEngineDestroy();
            foreach (var component in components)
            {
                if (component is Behaviour behaviour && behaviour.isActiveAndEnabled) Send(component, "OnDisable");
                if (component.m_Awoken) Send(component, "OnDestroy");
            }
            foreach (var component in components)
            {
                component.m_Destroyed = true;
                component.gameObject.m_Components.Remove(component);
                s_Components.Remove(component);
            }
            if (gameObject == null) return;
            gameObject.transform.SetParent(null, false);
            foreach (var child in components.Select(c => c.gameObject).Distinct()) child.m_Destroyed = true;
        }
    }

    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time => (float)timeAsDouble;
        public static double timeAsDouble { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float delta)
        {
            deltaTime = delta;
            timeAsDouble += delta;
            frameCount++;
        }

        internal static void Reset()
        {
            deltaTime = 0;
            timeAsDouble = 0;
            frameCount = 0;
        }
    }
}
