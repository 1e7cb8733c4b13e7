// The parts of the main scene that the tests' scenes and the device's scene build alike: the ARCore
// root prefab, the content manager prefab, the portal pair with the dimensions, and the screens with every state and its panels;
// and what both build with: the unset serialized fields filled as the editor holds them, a child object, the device's walk.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Evritro.AR;
using Evritro.AR.ARCore;
using Evritro.CMS;
using Evritro.Environment;
using Evritro.Onboarding;
using Evritro.UI;
using GoogleARCore;
using Temple.GameEvents;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Evritro.Peer
{
    public static class SceneParts
    {
        private static readonly Assembly Game = typeof(UIStateMachine).Assembly;

        /// <summary>The ARCore root prefab: the session and the device camera, at that height, tilted
        /// down by that pitch, with its background renderer, and the plane visualisation.</summary>
        public static ARCoreHandler ArCorePrefab(float pitch, float height = 0f)
        {
            var prefab = EngineHost.CreatePrefab("ARCore");
            var camera = Go("First Person Camera", prefab).AddComponent<Camera>();
            camera.transform.localPosition = new Vector3(0f, height, 0f);
            camera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
            camera.gameObject.AddComponent<ARCoreBackgroundRenderer>().BackgroundMaterial = new Material(Shader.Find("ARCore/ARBackground"));
            var session = prefab.AddComponent<ARCoreSession>();
            session.SessionConfig = ScriptableObject.CreateInstance<ARCoreSessionConfig>();
            var handler = prefab.AddComponent<ARCoreHandler>();
            EngineHost.Set(handler, "_firstPersonCamera", camera);
            EngineHost.Set(handler, "_planeVisualisation", Go("Planes", prefab));
            return EngineHost.Set(handler, "_arCoreSession", session);
        }

        /// <summary>The AssetBundleManager prefab as the boot scene holds it.</summary>
        public static AssetBundleManager ManagerPrefab(string baseUrl)
        {
            var prefab = EngineHost.CreatePrefab("AssetBundleManager");
            var downloader = EngineHost.Set(prefab.AddComponent<AssetBundleDownloader>(), "_baseUrlProduction", baseUrl);
            return Wire(prefab.AddComponent<AssetBundleManager>(), null, ("_bundleHandler", downloader));
        }

        /// <summary>The portal pair, the outer half with its portal and frame and raising the dimension
        /// switch, and the two dimensions (layers 8 and 9) that the portal joins.</summary>
        public static DimensionSetup Portals(GameEventBool dimensionSwitch, out OuterCavePortal outer, out InnerCavePortal inner)
        {
            var outerObject = new GameObject("OuterCavePortal");
            var portal = Go("Portal", outerObject).AddComponent<Portal>();
            outer = EngineHost.Set(outerObject.AddComponent<OuterCavePortal>(), "_portal", portal);
            EngineHost.Set(outer, "_frame", Go("Frame", outerObject));
            EngineHost.Set(outer, "_onDimensionSwitch", dimensionSwitch);
            inner = new GameObject("InnerCavePortal").AddComponent<InnerCavePortal>();
            var dimensions = new GameObject("Dimensions").AddComponent<DimensionSetup>();
            Dimension Dim(string name, int layer)
            {
                var dimension = Go(name, dimensions).AddComponent<Dimension>();
                dimension.layer = layer;
                return dimension;
            }
            EngineHost.Set(dimensions, "_outerCaveDimension", Dim("Real", 8));
            EngineHost.Set(dimensions, "_innerCaveDimension", Dim("Cave", 9));
            return EngineHost.Set(dimensions, "_portalEffect", portal);
        }

        /// <summary>The state machine with every state, each state's panels under its root canvas (the
        /// canvas inactive until the state shows, the panels until a screen shows them) and its own
        /// event assets; at most four games in the join list.</summary>
        public static UIStateMachine Screens(ARSceneSetup setup)
        {
            var ui = new GameObject("UI");
            ui.AddComponent<RectTransform>();
            var machine = Wire(ui.AddComponent<UIStateMachine>(), setup);
            foreach (var state in ui.GetComponentsInChildren<UIState>(true))
                EngineHost.Get<Component>(state, "_rootCanvas").gameObject.SetActive(false);
            EngineHost.Set(machine.MpJoinPrivateMenuState, "_maxGames", 4);
            return machine;
        }

        /// <summary>Sets the named serialized fields, then fills every other unset one as the editor holds
        /// it: the scene registry, a scriptable object of its own (an event asset nothing else shares), an
        /// empty array, list or other serializable value, an empty string, a linear curve, a material; and
        /// for a component a child object (a prefab where the field names one) for each object, transform
        /// or part of the engine or libraries. On the screens (objects with a RectTransform) the children
        /// are screen objects, under the root canvas once there is one, an array of parts has ten (the
        /// keypad's keys), and a part of the game's own is made and filled too (panels hidden until a
        /// screen shows them). Renderers get the editor's material.</summary>
        public static T Wire<T>(T target, ARSceneSetup setup, params (string field, object value)[] fields) where T : Object
        {
            foreach (var (field, value) in fields) EngineHost.Set(target, field, value);
            var parent = (target as Component)?.transform;
            var screen = parent is RectTransform;
            for (var t = target.GetType(); t.Assembly == Game; t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField)) || f.IsNotSerialized || f.IsInitOnly
                        || f.GetValue(target) != null || fields.Any(x => x.field == f.Name)) continue;
                    var value = Make(f.FieldType, f.Name, parent, screen, setup);
                    f.SetValue(target, value);
                    if (f.Name == "_rootCanvas") parent = ((Component)value).transform;
                }
            if (target is Component c) Dress(c.gameObject);
            return target;
        }

        private static object Make(Type type, string name, Transform parent, bool screen, ARSceneSetup setup)
        {
            if (type == typeof(ARSceneSetup)) return setup;
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return ScriptableObject.CreateInstance(type);
            if (type == typeof(string)) return "";
            if (type == typeof(AnimationCurve)) return AnimationCurve.Linear(0, 0, 1, 1);
            if (type == typeof(Material)) return new Material(Shader.Find("Standard")) { name = name };
            if (type.IsArray)
            {
                var element = type.GetElementType();
                var array = Array.CreateInstance(element, screen && typeof(Component).IsAssignableFrom(element) ? 10 : 0);
                for (int i = 0; i < array.Length; i++) array.SetValue(Make(element, name + i, parent, screen, setup), i);
                return array;
            }
            if (!typeof(Object).IsAssignableFrom(type))
                return type.IsClass && !typeof(Delegate).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;
            if (parent == null || type.Assembly != typeof(Object).Assembly && !(screen && type.Assembly == Game)) return null;
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
                return type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : null;

            var go = name.EndsWith("Prefab") ? EngineHost.CreatePrefab(name) : Go(name, parent);
            if (screen) go.AddComponent<RectTransform>();
            if (name == "_sharingPrefab") Wire(go.AddComponent<Sharing.Sharing>(), setup);
            if (name == "_multiplayerSlotPrefab") Wire(go.AddComponent<MultiplayerGameSlot>(), setup);
            if (type == typeof(GameObject)) return go;
            // Panels are hidden until a screen shows them.
            if (type == typeof(HidableElement)) go.SetActive(false);
            if (type.IsAbstract) type = type.Assembly.GetTypes().First(t => !t.IsAbstract && type.IsAssignableFrom(t));
            return Wire(go.GetComponent(type) ?? go.AddComponent(type), setup);
        }

        /// <summary>Gives each renderer of the object that has none the material the editor would.</summary>
        private static void Dress(GameObject go)
        {
            foreach (var r in go.GetComponents<Renderer>().Where(r => r.sharedMaterial == null))
                r.sharedMaterial = new Material(Shader.Find("Standard")) { name = go.name };
        }

        /// <summary>Moves the camera (the device) to the position in steps of 2 cm, a frame each
        /// (by default one frame of the engine).</summary>
        public static void Walk(Camera camera, Vector3 to, Action frame = null)
        {
            var eye = camera.transform;
            while (eye.position != to)
            {
                eye.position = Vector3.MoveTowards(eye.position, to, 0.02f);
                if (frame != null) frame();
                else EngineHost.RunFrames(1);
            }
        }

        /// <summary>A new object, under the parent (an object or a component) at that local position.</summary>
        public static GameObject Go(string name, object parent = null, Vector3 position = default)
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent is GameObject g ? g.transform : ((Component)parent).transform, false);
            go.transform.localPosition = position;
            return go;
        }
    }

    /// <summary>A scene's event assets by name, one asset for everything that names it.</summary>
    public sealed class EventAssets : Dictionary<string, ScriptableObject>
    {
        public T Get<T>(string name) where T : ScriptableObject => (T)(TryGetValue(name, out var e) ? e : this[name] = ScriptableObject.CreateInstance<T>());
    }
}
