// The host's part of the engine stand-in (what the Unity player does): run frames, register what
// a scene name builds, build objects as a scene would, set serialized fields, empty the world.
// The game code never calls it; the example and the tests do.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;
        public static readonly List<string> LogLines = new List<string>();
        private static readonly List<Action> NextFrameActions = new List<Action>();

        static EngineHost() => World.Clear();

        /// <summary>Empties the world: every object, scene, coroutine, timer and log line.</summary>
        public static void Reset()
        {
            World.Clear();
            NextFrameActions.Clear();
            Resources.Loaded.Clear();
            LogLines.Clear();
            Time.Reset();
            Input.Reset();
        }

        public static void RegisterScene(string name, Action build)
        {
            World.SceneBuilders[name] = build;
            if (!World.SceneOrder.Contains(name)) World.SceneOrder.Add(name);
        }

        /// <summary>Creates objects as a loaded scene holds them: Awake and OnEnable run once the
        /// build returns, after its serialized fields are set.</summary>
        public static void Build(Action build) => World.Defer(build);

        /// <summary>A prefab asset: not in any scene, it gets no messages until instantiated.</summary>
        public static GameObject CreatePrefab(string name)
        {
            var go = GameObject.CreateDetached(name);
            go.IsAsset = true;
            return go;
        }

        public static void RunFrames(int count, float deltaTime = FrameTime)
        {
            for (int i = 0; i < count; i++)
            {
                var actions = NextFrameActions.ToList();
                NextFrameActions.Clear();
                foreach (var a in actions) a();
                World.RunFrame(deltaTime);
            }
        }

        public static void RunSeconds(float seconds, float deltaTime = FrameTime) => RunFrames((int)Math.Ceiling(seconds / deltaTime), deltaTime);

        /// <summary>Runs frames until the condition holds; false if it still fails after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 6000, float deltaTime = FrameTime)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                RunFrames(1, deltaTime);
            }
            return condition();
        }

        public static T Set<T>(T target, string field, object value)
        {
            Field(target.GetType(), field).SetValue(target, value);
            return target;
        }

        public static TValue Get<TValue>(object target, string field) => (TValue)Field(target.GetType(), field).GetValue(target);

        private static FieldInfo Field(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
                if (f != null) return f;
            }
            throw new MissingFieldException(type.Name, name);
        }

        internal static void NextFrame(Action action) => NextFrameActions.Add(action);
    }
}
