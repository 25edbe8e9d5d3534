// Stand-in for Unity's player loop: object registry, messages, frames, destroys, scenes and the main-thread context.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>
    /// The one entry that the host and the tests drive: reset the world, run frames, quit.
    /// </summary>
    public static class Player
    {
        private static readonly List<GameObject> s_Objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> s_Awoken = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> s_Enabled = new HashSet<MonoBehaviour>();
        private static readonly HashSet<MonoBehaviour> s_Started = new HashSet<MonoBehaviour>();
        private static readonly List<(Object target, float time)> s_DestroyQueue = new List<(Object, float)>();
        private static readonly MainThreadContext s_Context = new MainThreadContext();
        private static readonly List<Action> s_NextFrame = new List<Action>();
        private static bool s_QuitRequested;
        private static float s_FixedTime;

        /// <summary>Seconds of real (and, at timeScale 1, game) time that one frame advances.</summary>
        public static float FrameStep { get; set; } = 1f / 60f;

        /// <summary>Set once Application.Quit was handled (OnApplicationQuit and quitting sent).</summary>
        public static bool HasQuit { get; private set; }

        /// <summary>The name of the scene that is loaded now.</summary>
        public static string ActiveSceneName { get; internal set; } = "Main";

        /// <summary>Raised by Reset, for library stand-ins that keep loaded assets: a new world starts without them.</summary>
        internal static event Action WorldReset;

        /// <summary>Destroys every object at once and starts a new world at frame 0, without the assets loaded before.</summary>
        public static void Reset()
        {
            InstallContext();
            foreach (var go in s_Objects.ToArray())
            {
                if (go.transform.parent == null) DestroyNow(go);
            }
            s_Objects.Clear();
            s_Behaviours.Clear();
            s_Awoken.Clear();
            s_Enabled.Clear();
            s_Started.Clear();
            s_DestroyQueue.Clear();
            s_NextFrame.Clear();
            Coroutines.Clear();
            s_Context.Clear();
            s_QuitRequested = false;
            HasQuit = false;
            s_FixedTime = 0;
            FrameStep = 1f / 60f;
            ActiveSceneName = "Main";
            Time.Reset();
            WorldReset?.Invoke();
        }

        /// <summary>Calls the [RuntimeInitializeOnLoadMethod] methods of the given assemblies for one load type.</summary>
        public static void RunInitializeOnLoadMethods(RuntimeInitializeLoadType loadType, params Assembly[] assemblies)
        {
            InstallContext();
            foreach (var assembly in assemblies)
            {
                foreach (var type in assembly.GetTypes())
                {
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute == null || attribute.loadType != loadType) continue;
                        Messages.Call(() => method.Invoke(null, null));
                    }
                }
            }
        }

        /// <summary>Runs n frames, or fewer when the application quits.</summary>
        public static void RunFrames(int n)
        {
            for (var i = 0; i < n && !HasQuit; i++) Step();
        }

        /// <summary>Runs frames until the condition holds; false when maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (var i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                if (HasQuit) return condition();
                Step();
            }
            return condition();
        }

        /// <summary>One frame: time, FixedUpdate, Start, Update, async continuations, coroutines, LateUpdate, end of frame, destroys.</summary>
        public static void Step()
        {
            InstallContext();
            Time.Advance(FrameStep);
            var pending = s_NextFrame.ToArray();
            s_NextFrame.Clear();
            foreach (var action in pending) Messages.Call(action);
            // Fixed steps here catch up with Time.time however far it has run, whereas Unity caps
            // a frame's catch-up at Time.maximumDeltaTime.
            while (s_FixedTime + Time.fixedDeltaTime <= Time.time)
            {
                s_FixedTime += Time.fixedDeltaTime;
                Broadcast("FixedUpdate", started: true);
            }
            // Start runs after the FixedUpdate loop, so a behaviour gets no FixedUpdate in the
            // frame of its Start. Unity calls Start before that behaviour's first FixedUpdate.
            RunStarts();
            Broadcast("Update", started: true);
            s_Context.Pump();
            Coroutines.Run(Coroutines.Phase.Update);
            Broadcast("LateUpdate", started: true);
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            // Destroys queued with Destroy are carried out here, after the end-of-frame coroutines
            // have run, so those coroutines still see the objects alive. Unity finishes such
            // destroys before rendering, which is before WaitForEndOfFrame resumes.
            ProcessDestroys();
            s_Context.Pump();
            if (s_QuitRequested && !HasQuit) Quit();
        }

        /// <summary>Sends OnApplicationPause(paused) to every live MonoBehaviour, as the OS does when the app goes to the background.</summary>
        public static void SendApplicationPause(bool paused) => Broadcast("OnApplicationPause", false, paused);

        /// <summary>Sends OnApplicationFocus(focus) to every live MonoBehaviour.</summary>
        public static void SendApplicationFocus(bool focus) => Broadcast("OnApplicationFocus", false, focus);

        /// <summary>Ends the application as Unity does: OnApplicationQuit, Application.quitting, then every object is destroyed.</summary>
        public static void Quit()
        {
            if (HasQuit) return;
            InstallContext();
            Broadcast("OnApplicationQuit", started: false);
            Messages.Call(Application.InvokeQuitting);
            HasQuit = true;
            foreach (var go in s_Objects.ToArray())
            {
                if (go && go.transform.parent == null) DestroyNow(go);
            }
        }

        internal static void RequestQuit() => s_QuitRequested = true;

        /// <summary>Runs the action at the start of the next frame (operations that the engine completes later).</summary>
        internal static void NextFrame(Action action) => s_NextFrame.Add(action);

        private static void InstallContext()
        {
            s_Context.Bind();
            if (SynchronizationContext.Current != s_Context) SynchronizationContext.SetSynchronizationContext(s_Context);
        }

        /// <summary>A prefab asset (outside the scene, no messages); its copies made by Instantiate are live.</summary>
        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            var go = new GameObject(name, true);
            foreach (var type in components) go.AddComponent(type);
            return go;
        }

        // ---- registry ----

        internal static void Register(GameObject go) => s_Objects.Add(go);

        internal static Scene SceneOf(GameObject go)
        {
            if (go.m_IsAsset) return default;
            var root = go.transform;
            while (root.parent != null) root = root.parent;
            return new Scene(root.gameObject.m_DontDestroyOnLoad ? "DontDestroyOnLoad" : ActiveSceneName);
        }

        internal static void MoveToScene(GameObject go, bool live)
        {
            foreach (var t in go.GetComponentsInChildren<Transform>(true))
            {
                var g = t.gameObject;
                if (g.m_IsAsset == !live) continue;
                g.m_IsAsset = !live;
                if (live)
                {
                    s_Objects.Add(g);
                    foreach (var b in g.m_Components.OfType<MonoBehaviour>()) s_Behaviours.Add(b);
                }
            }
            if (live && go.activeInHierarchy) OnHierarchyActiveChanged(go, true);
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            foreach (var go in s_Objects.ToArray())
            {
                if (go.m_Destroyed || (!includeInactive && !go.activeInHierarchy)) continue;
                foreach (var c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
        }

        internal static GameObject FindGameObject(string path)
        {
            var parts = path.TrimStart('/').Split(new[] { '/' }, 2);
            foreach (var go in s_Objects)
            {
                if (go.m_Destroyed || !go.activeInHierarchy || go.transform.parent != null || go.name != parts[0]) continue;
                if (parts.Length == 1) return go;
                var found = go.transform.Find(parts[1]);
                if (found != null && found.gameObject.activeInHierarchy) return found.gameObject;
            }
            if (parts.Length == 1)
            {
                return s_Objects.FirstOrDefault(go => !go.m_Destroyed && go.activeInHierarchy && go.name == path);
            }
            return null;
        }

        // ---- lifecycle ----

        internal static void OnComponentAdded(Component component)
        {
            if (!(component is MonoBehaviour behaviour) || component.gameObject.m_IsAsset) return;
            s_Behaviours.Add(behaviour);
            if (behaviour.gameObject.activeInHierarchy) Activate(behaviour);
        }

        private static void Activate(MonoBehaviour behaviour)
        {
            if (behaviour.m_Destroyed) return;
            if (s_Awoken.Add(behaviour)) Messages.Send(behaviour, "Awake", null);
            if (behaviour.enabled && !behaviour.m_Destroyed && behaviour.gameObject.activeInHierarchy && s_Enabled.Add(behaviour))
            {
                Messages.Send(behaviour, "OnEnable", null);
            }
        }

        private static void Deactivate(MonoBehaviour behaviour)
        {
            if (s_Enabled.Remove(behaviour)) Messages.Send(behaviour, "OnDisable", null);
        }

        internal static void OnEnabledChanged(Behaviour behaviour, bool enabled)
        {
            if (!(behaviour is MonoBehaviour mb) || mb.gameObject == null || mb.gameObject.m_IsAsset || !mb.gameObject.activeInHierarchy) return;
            if (enabled) Activate(mb);
            else Deactivate(mb);
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            if (go.m_IsAsset) return;
            var behaviours = go.GetComponentsInChildren<MonoBehaviour>(true)
                .Where(b => b.gameObject.activeInHierarchy == active).ToArray();
            foreach (var b in behaviours)
            {
                if (active) Activate(b);
                else
                {
                    Deactivate(b);
                    Coroutines.StopAll(b);
                }
            }
        }

        private static void RunStarts()
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Destroyed || !s_Enabled.Contains(b) || s_Started.Contains(b)) continue;
                s_Started.Add(b);
                var result = Messages.SendWithResult(b, "Start");
                if (result is IEnumerator routine && b.gameObject.activeInHierarchy) Coroutines.Start(b, routine);
            }
        }

        private static void Broadcast(string message, bool started, object arg = null)
        {
            foreach (var b in s_Behaviours.ToArray())
            {
                if (b.m_Destroyed || !s_Enabled.Contains(b)) continue;
                if (started && !s_Started.Contains(b)) continue;
                Messages.Send(b, message, arg);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object target, float delay)
        {
            s_DestroyQueue.Add((target, Time.time + Mathf.Max(0, delay)));
        }

        private static void ProcessDestroys()
        {
            if (s_DestroyQueue.Count == 0) return;
            var due = s_DestroyQueue.Where(d => d.time <= Time.time).ToList();
            s_DestroyQueue.RemoveAll(d => d.time <= Time.time);
            foreach (var (target, _) in due)
            {
                if (target) DestroyNow(target);
            }
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    DestroyGameObject(go);
                    break;
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed.");
                    break;
                case Component c:
                    DestroyComponent(c);
                    break;
                default:
                    // A ScriptableObject gets only OnDestroy here. Unity also sends it OnDisable
                    // before OnDestroy.
                    if (target is ScriptableObject so) Messages.Send(so, "OnDestroy", null);
                    target.m_Destroyed = true;
                    break;
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed) return;
            var all = go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).ToArray();
            foreach (var g in all)
            {
                foreach (var b in g.m_Components.OfType<MonoBehaviour>().ToArray()) Deactivate(b);
            }
            foreach (var g in all)
            {
                foreach (var b in g.m_Components.OfType<MonoBehaviour>().ToArray())
                {
                    Coroutines.StopAll(b);
                    if (s_Awoken.Remove(b)) Messages.Send(b, "OnDestroy", null);
                }
            }
            go.transform.m_Parent?.m_Children.Remove(go.transform);
            go.transform.m_Parent = null;
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) Forget(c);
                g.m_Destroyed = true;
                s_Objects.Remove(g);
            }
        }

        private static void DestroyComponent(Component c)
        {
            if (c.m_Destroyed) return;
            if (c is MonoBehaviour b)
            {
                Deactivate(b);
                Coroutines.StopAll(b);
                if (s_Awoken.Remove(b)) Messages.Send(b, "OnDestroy", null);
            }
            c.gameObject?.m_Components.Remove(c);
            Forget(c);
        }

        private static void Forget(Component c)
        {
            c.m_Destroyed = true;
            if (c is MonoBehaviour b)
            {
                s_Behaviours.Remove(b);
                s_Enabled.Remove(b);
                s_Started.Remove(b);
                s_Awoken.Remove(b);
            }
        }

        // ---- scenes ----

        internal static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            // A Single load here destroys the old objects and renames the scene at once, and an
            // Additive load does nothing. Unity's SceneManager.LoadScene completes the load in the
            // next frame, and an additive load brings in that scene's objects.
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in s_Objects.ToArray())
                {
                    if (go && go.transform.parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
                }
                ActiveSceneName = sceneName;
            }
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            switch (original)
            {
                case GameObject go:
                    return CloneGameObject(go, parent, worldPositionStays, position, rotation);
                case Component component:
                    var copy = CloneGameObject(component.gameObject, parent, worldPositionStays, position, rotation);
                    var index = component.gameObject.m_Components.IndexOf(component);
                    return copy.m_Components[index];
                default:
                    var clone = (Object)Activator.CreateInstance(original.GetType(), true);
                    Serialization.CopyFields(original, clone, new Dictionary<Object, Object>());
                    clone.name = original.name + "(Clone)";
                    if (clone is ScriptableObject so)
                    {
                        Messages.Send(so, "Awake", null);
                        Messages.Send(so, "OnEnable", null);
                    }
                    return clone;
            }
        }

        private static GameObject CloneGameObject(GameObject original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component source, Component copy)>();
            var root = BuildCopy(original, map, pairs);
            root.name = original.name + "(Clone)";
            foreach (var (source, copy) in pairs)
            {
                if (source is Transform st)
                {
                    var ct = (Transform)copy;
                    ct.localPosition = st.localPosition;
                    ct.localRotation = st.localRotation;
                    ct.localScale = st.localScale;
                    if (st is RectTransform sr && ct is RectTransform cr)
                    {
                        cr.sizeDelta = sr.sizeDelta;
                        cr.pivot = sr.pivot;
                    }
                }
                else
                {
                    Serialization.CopyFields(source, copy, map);
                }
            }
            if (parent != null)
            {
                // Attached without messages: Awake runs once the copy is placed, as in Unity.
                var worldPosition = root.transform.position;
                var worldRotation = root.transform.rotation;
                root.transform.m_Parent = parent;
                parent.m_Children.Add(root.transform);
                if (worldPositionStays)
                {
                    root.transform.position = worldPosition;
                    root.transform.rotation = worldRotation;
                }
            }
            if (position.HasValue) root.transform.position = position.Value;
            if (rotation.HasValue) root.transform.rotation = rotation.Value;
            if (parent == null || !parent.gameObject.m_IsAsset) MoveToScene(root, true);
            return root;
        }

        private static GameObject BuildCopy(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(source.name, true)
            {
                m_ActiveSelf = source.m_ActiveSelf,
                layer = source.layer,
                tag = source.tag
            };
            map[source] = go;
            map[source.transform] = go.transform;
            pairs.Add((source.transform, go.transform));
            foreach (var c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.m_GameObject = go;
                go.m_Components.Add(copy);
                if (c is Behaviour sb) ((Behaviour)copy).SetEnabledSilently(sb.enabled);
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (var child in source.transform.m_Children)
            {
                var childCopy = BuildCopy(child.gameObject, map, pairs);
                childCopy.transform.m_Parent = go.transform;
                go.transform.m_Children.Add(childCopy.transform);
            }
            return go;
        }
    }
}
