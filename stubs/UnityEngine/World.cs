// Stand-in for the Unity engine's player loop: the objects of the loaded scenes, their messages
// in Unity's order, coroutines, Invoke, deferred destroy and scene loads. Only EngineHost drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>An engine component that is no MonoBehaviour but works each frame, after Update
    /// (NavMeshAgent); it is ticked while disabled too, to notice it.</summary>
    internal interface IFrameTick { void Tick(float deltaTime); }

    internal static class World
    {
        private static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<ScriptableObject> ScriptableObjects = new List<ScriptableObject>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<(MonoBehaviour owner, string method, float time)> Invokes = new List<(MonoBehaviour, string, float)>();
        private static readonly List<(Object obj, float time)> PendingDestroys = new List<(Object, float)>();
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        internal static readonly Dictionary<string, Action> SceneBuilders = new Dictionary<string, Action>();
        internal static readonly List<string> SceneOrder = new List<string>();
        internal static readonly List<(string name, LoadSceneMode mode, AsyncOperation op)> PendingLoads = new List<(string, LoadSceneMode, AsyncOperation)>();
        internal static readonly List<(Scene scene, AsyncOperation op)> PendingUnloads = new List<(Scene, AsyncOperation)>();
        internal static readonly List<Scene> LoadedScenes = new List<Scene>();
        internal static Scene ActiveScene;
        internal static readonly Scene DontDestroyScene = new Scene { m_Name = "DontDestroyOnLoad", m_BuildIndex = -1, m_Handle = -1 };
        private static int s_NextSceneHandle = 1;
        private static int s_Defer;
        private static readonly List<GameObject> Deferred = new List<GameObject>();
        internal static int Frame;
        /// <summary>The tween engine's step (DOTween stand-in), run after the Update pass; emptied with the world.</summary>
        internal static Action<float> TweenUpdate;
        /// <summary>Raised at the start of each frame, after time advances (the networking stand-in polls its sockets here).</summary>
        internal static event Action FrameStarted;

        internal static void Clear()
        {
            foreach (var go in Objects) { go.m_Destroyed = true; foreach (var c in go.ComponentList) c.m_Destroyed = true; }
            foreach (var so in ScriptableObjects) so.m_Destroyed = true;
            Objects.Clear(); ScriptableObjects.Clear(); Coroutines.Clear(); Invokes.Clear(); PendingDestroys.Clear();
            SceneBuilders.Clear(); SceneOrder.Clear(); PendingLoads.Clear(); PendingUnloads.Clear(); LoadedScenes.Clear();
            Deferred.Clear(); s_Defer = 0; Frame = 0; TweenUpdate = null;
            ActiveScene = NewScene("Untitled");
        }

        internal static Scene NewScene(string name)
        {
            var scene = new Scene { m_Name = name, m_BuildIndex = SceneOrder.IndexOf(name), m_Handle = s_NextSceneHandle++ };
            LoadedScenes.Add(scene);
            return scene;
        }

        private static Scene s_LoadingScene;
        private static bool s_IsLoading;

        internal static void Add(GameObject go)
        {
            go.SceneValue = s_IsLoading ? s_LoadingScene : ActiveScene;
            Objects.Add(go);
            if (s_Defer > 0) Deferred.Add(go);
        }

        internal static IEnumerable<GameObject> SceneObjects() => Objects.Where(g => !g.m_Destroyed && !g.IsAsset).ToList();

        private static IEnumerable<GameObject> Subtree(GameObject go)
        {
            yield return go;
            foreach (Transform child in go.transform)
                foreach (var g in Subtree(child.gameObject)) yield return g;
        }

        // ---- messages ----

        internal static object Call(Object target, string method, object[] args)
        {
            var m = Find(target.GetType(), method, args?.Length ?? 0);
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return null; }
        }

        private static MethodInfo Find(Type type, string name, int argCount)
        {
            if (Methods.TryGetValue((type, name + argCount), out var m)) return m;
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .Where(x => x.Name == name && !x.IsGenericMethodDefinition)
                     .OrderBy(x => Math.Abs(x.GetParameters().Length - argCount))
                     .FirstOrDefault(x => x.GetParameters().Length == argCount || x.GetParameters().Length == 0);
            return Methods[(type, name + argCount)] = m;
        }

        internal static void Send(Object target, string message)
        {
            var result = Call(target, message, null);
            if (result is IEnumerator routine && target is MonoBehaviour mb && mb.isActiveAndEnabled) StartCoroutine(mb, routine);
        }

        private static void Wake(MonoBehaviour b)
        {
            if (b.m_Destroyed || !b.gameObject.activeInHierarchy) return;
            if (!b.m_Awoken) { b.m_Awoken = true; Send(b, "Awake"); }
            if (b.m_Enabled && !b.m_OnEnableCalled && b.gameObject.activeInHierarchy && !b.m_Destroyed) { b.m_OnEnableCalled = true; Send(b, "OnEnable"); }
        }

        private static void Sleep(MonoBehaviour b)
        {
            if (b.m_OnEnableCalled) { b.m_OnEnableCalled = false; Send(b, "OnDisable"); }
        }

        internal static void ComponentAdded(Component c)
        {
            var go = c.gameObject;
            if (go.IsAsset || s_Defer > 0 || !(c is MonoBehaviour b)) return;
            Wake(b);
        }

        internal static void Activate(GameObject root)
        {
            foreach (var go in Subtree(root)) { go.IsAsset = false; Add(go); }
            if (s_Defer > 0) return;
            foreach (var go in Subtree(root).ToList())
                foreach (var b in go.ComponentList.OfType<MonoBehaviour>().ToList()) Wake(b);
        }

        internal static Dictionary<GameObject, bool> ActiveStates(GameObject go) => Subtree(go).ToDictionary(g => g, g => g.activeInHierarchy);

        internal static void ApplyActiveChanges(GameObject go, Dictionary<GameObject, bool> before)
        {
            if (go.IsAsset || s_Defer > 0) return;
            foreach (var g in Subtree(go).ToList())
            {
                bool was = before.TryGetValue(g, out var w) && w, now = g.activeInHierarchy;
                if (was == now) continue;
                foreach (var b in g.ComponentList.OfType<MonoBehaviour>().ToList())
                {
                    if (now) Wake(b);
                    else { Sleep(b); StopCoroutines(b, _ => true); }
                }
            }
        }

        internal static void EnabledChanged(Behaviour behaviour)
        {
            if (!(behaviour is MonoBehaviour b) || b.gameObject == null || b.gameObject.IsAsset || s_Defer > 0 || !b.gameObject.activeInHierarchy) return;
            if (b.m_Enabled) Wake(b); else Sleep(b);
        }

        internal static void MakeAsset(GameObject go)
        {
            foreach (var g in Subtree(go)) { g.IsAsset = true; Objects.Remove(g); }
        }

        internal static void MoveToDontDestroy(GameObject root) => root.SceneValue = DontDestroyScene;

        internal static void Defer(Action build)
        {
            s_Defer++;
            try { build(); }
            finally { s_Defer--; }
            if (s_Defer > 0) return;
            var created = Deferred.ToList();
            Deferred.Clear();
            foreach (var go in created.Where(g => !g.IsAsset))
                foreach (var b in go.ComponentList.OfType<MonoBehaviour>().ToList()) Wake(b);
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float t) => PendingDestroys.Add((obj, Time.time + t));

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go:
                    var all = Subtree(go).ToList();
                    foreach (var g in all) foreach (var b in g.ComponentList.OfType<MonoBehaviour>().ToList()) Sleep(b);
                    foreach (var g in all)
                        foreach (var b in g.ComponentList.OfType<MonoBehaviour>().ToList())
                            if (b.m_Awoken) Send(b, "OnDestroy");
                    foreach (var g in all)
                    {
                        foreach (var c in g.ComponentList) { c.m_Destroyed = true; StopCoroutines(c as MonoBehaviour, _ => true); }
                        g.m_Destroyed = true;
                        Objects.Remove(g);
                    }
                    go.transform.AttachToParentSilently(null);
                    break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    break;
                case Component c:
                    if (c is MonoBehaviour mb) { Sleep(mb); if (mb.m_Awoken) Send(mb, "OnDestroy"); StopCoroutines(mb, _ => true); }
                    c.m_Destroyed = true;
                    c.gameObject.ComponentList.Remove(c);
                    break;
                case ScriptableObject so:
                    Send(so, "OnDisable");
                    Send(so, "OnDestroy");
                    so.m_Destroyed = true;
                    ScriptableObjects.Remove(so);
                    break;
                default:
                    obj.m_Destroyed = true;
                    break;
            }
        }

        // ---- coroutines and invokes ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { Owner = owner, Routine = routine };
            c.Stack.Push(routine);
            Coroutines.Add(c);
            Resume(c);
            return c;
        }

        private static void Resume(Coroutine c)
        {
            c.Wait = null;
            while (c.Stack.Count > 0 && !c.Done)
            {
                var top = c.Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); break; }
                if (c.Done) return;
                if (!moved) { c.Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.Stack.Push(nested); continue; }
                c.Wait = y;
                c.YieldFrame = Frame;
                if (y is WaitForSeconds w) c.ResumeAt = Time.time + w.Seconds;
                return;
            }
            c.Done = true;
            Coroutines.Remove(c);
        }

        private static bool Ready(Coroutine c, bool endOfFrame)
        {
            switch (c.Wait)
            {
                case WaitForEndOfFrame _: return endOfFrame;
                case WaitForSeconds _: return !endOfFrame && Time.time >= c.ResumeAt;
                case YieldInstruction y: return !endOfFrame && !y.KeepWaiting;
                default: return !endOfFrame && Frame > c.YieldFrame;
            }
        }

        internal static void StopCoroutine(Coroutine c)
        {
            c.Done = true;
            Coroutines.Remove(c);
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            if (owner == null && !(owner is object)) return;
            foreach (var c in Coroutines.Where(c => ReferenceEquals(c.Owner, owner) && match(c)).ToList()) StopCoroutine(c);
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (var c in Coroutines.ToList())
            {
                if (c.Done) continue;
                if (c.Owner.m_Destroyed || !c.Owner.gameObject.activeInHierarchy) { StopCoroutine(c); continue; }
                if (Ready(c, endOfFrame)) Resume(c);
            }
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float delay) => Invokes.Add((owner, method, Time.time + delay));
        internal static void CancelInvoke(MonoBehaviour owner, string method) => Invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        internal static bool IsInvoking(MonoBehaviour owner, string method) => Invokes.Any(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));

        private static void RunInvokes()
        {
            foreach (var inv in Invokes.ToList())
            {
                if (inv.time > Time.time || !Invokes.Contains(inv)) continue;
                Invokes.Remove(inv);
                if (inv.owner.m_Destroyed) continue;
                Call(inv.owner, inv.method, null);
            }
        }

        // ---- the frame ----

        private static List<MonoBehaviour> Behaviours() => SceneObjects().SelectMany(g => g.ComponentList.OfType<MonoBehaviour>()).ToList();

        internal static void RunFrame(float dt)
        {
            Frame++;
            Time.Advance(dt);
            FrameStarted?.Invoke();
            ProcessSceneLoads();
            List<MonoBehaviour> starting;
            while ((starting = Behaviours().Where(b => b.m_Awoken && !b.m_Started && b.isActiveAndEnabled).ToList()).Count > 0)
                foreach (var b in starting)
                    if (!b.m_Started && b.isActiveAndEnabled) { b.m_Started = true; Send(b, "Start"); }
            // This loop itself sends Start, Update and LateUpdate but no FixedUpdate, which Unity
            // runs before Update.
            foreach (var b in Behaviours()) if (b.m_Started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (var t in SceneObjects().SelectMany(g => g.ComponentList.OfType<IFrameTick>()).ToList()) t.Tick(Time.deltaTime);
            TweenUpdate?.Invoke(Time.deltaTime);
            RunInvokes();
            RunCoroutines(false);
            foreach (var b in Behaviours()) if (b.m_Started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            RunCoroutines(true);
            foreach (var d in PendingDestroys.Where(d => d.time <= Time.time).ToList())
            {
                PendingDestroys.Remove(d);
                DestroyNow(d.obj);
            }
        }

        private static void ProcessSceneLoads()
        {
            foreach (var unload in PendingUnloads.ToList())
            {
                PendingUnloads.Remove(unload);
                foreach (var go in SceneObjects().Where(g => g.transform.parent == null && g.SceneValue == unload.scene).ToList()) DestroyNow(go);
                LoadedScenes.Remove(unload.scene);
                unload.op.Complete();
            }
            foreach (var load in PendingLoads.ToList())
            {
                PendingLoads.Remove(load);
                if (load.mode == LoadSceneMode.Single)
                {
                    foreach (var go in SceneObjects().Where(g => g.transform.parent == null && g.SceneValue != DontDestroyScene).ToList()) DestroyNow(go);
                    LoadedScenes.Clear();
                }
                var scene = NewScene(load.name);
                if (load.mode == LoadSceneMode.Single || !ActiveScene.IsValid()) ActiveScene = scene;
                s_LoadingScene = scene;
                s_IsLoading = true;
                try { Defer(SceneBuilders[load.name]); }
                finally { s_IsLoading = false; }
                // Unity writes no such log line when it loads a scene.
                Debug.Log($"Scene '{load.name}' loaded ({load.mode})");
                SceneManager.RaiseSceneLoaded(scene, load.mode);
                load.op.Complete();
            }
        }
    }
}
