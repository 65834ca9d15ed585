// Plain stand-in for the Unity engine: the frame loop, scene loading and coroutines, and what the
// host (the example or a test) calls in place of the editor and the player: registering scenes,
// loading the first one, stepping frames, and pausing or resuming the application.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class Engine
    {
        private class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public string name;
            public double wakeTime;
            public int wakeFrame;
            public bool done;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> doomed = new List<Object>();
        private static readonly List<Routine> routines = new List<Routine>();
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static string sPendingLevel;
        internal static double dTime;
        internal static float fDeltaTime;
        private static int iFrame;

        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        internal static IEnumerable<GameObject> Live()
        {
            return objects.Where(o => !o.bDestroyed && !o.bAsset);
        }

        // Clears everything that an earlier run left and builds the first scene.
        public static void Start(string firstScene)
        {
            foreach (GameObject go in objects.ToArray())
                DestroyNow(go);
            routines.Clear();
            doomed.Clear();
            PlayerPrefs.DeleteAll();
            dTime = 0;
            iFrame = 0;
            Load(firstScene);
        }

        // One frame: Start for new behaviours, Update, coroutines, then destroys and a level load.
        public static void Step(float deltaTime)
        {
            iFrame++;
            fDeltaTime = deltaTime;
            dTime += deltaTime;

            MonoBehaviour[] fresh;
            while ((fresh = Behaviours().Where(b => !b.bStarted).ToArray()).Length > 0)
            {
                foreach (MonoBehaviour behaviour in fresh)
                {
                    behaviour.bStarted = true;
                    // Start is the only setup message sent here: Awake, OnEnable and OnDisable are
                    // never called in this stub, whereas Unity sends Awake when an object is
                    // created and OnEnable or OnDisable as it is activated or deactivated.
                    Call(behaviour, "Start");
                }
            }
            foreach (MonoBehaviour behaviour in Behaviours().Where(b => b.bStarted).ToArray())
            {
                if (behaviour != null && behaviour.enabled && behaviour.gameObject.activeInHierarchy)
                    Call(behaviour, "Update");
            }
            foreach (Routine routine in routines.ToArray())
            {
                if (routine.owner == null || !routine.owner.gameObject.activeInHierarchy)
                    routine.done = true;
                else if (!routine.done && iFrame >= routine.wakeFrame && dTime >= routine.wakeTime)
                    Advance(routine);
            }
            routines.RemoveAll(r => r.done);

            while (doomed.Count > 0)
            {
                Object obj = doomed[0];
                doomed.RemoveAt(0);
                if (obj is GameObject go)
                    DestroyNow(go);
                else if (obj is Component component && !component.bDestroyed)
                    DestroyComponent(component);
            }
            if (sPendingLevel != null)
            {
                string level = sPendingLevel;
                sPendingLevel = null;
                foreach (GameObject go in Live().Where(o => o.transform.parent is null && !o.bKeep).ToArray())
                    DestroyNow(go);
                Load(level);
            }
        }

        // Runs frames in real time while the host's callback, called before each frame, says so.
        public static void Run(Func<bool> beforeFrame)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (beforeFrame())
            {
                float elapsed = (float)clock.Elapsed.TotalSeconds;
                clock.Restart();
                Step(elapsed);
                Thread.Sleep(15);
            }
        }

        // OnApplicationPause(bool) on every behaviour.
        public static void Pause(bool paused)
        {
            foreach (MonoBehaviour behaviour in Behaviours().ToArray())
            {
                MethodInfo method = behaviour.GetType().GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                    Call(behaviour, method, new object[] { paused });
            }
        }

        private static void Load(string level)
        {
            Application.loadedLevelName = level;
            // A name that was never registered throws KeyNotFoundException here, where Unity logs
            // an error and loads nothing.
            scenes[level]();
        }

        private static IEnumerable<MonoBehaviour> Behaviours()
        {
            return Live().Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => !b.bDestroyed && b.enabled);
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body, string name)
        {
            Routine routine = new Routine { owner = owner, body = body, name = name };
            Advance(routine);
            if (!routine.done)
                routines.Add(routine);
        }

        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Routine routine in routines.Where(r => r.owner == owner && r.name == name))
                routine.done = true;
        }

        // null waits a frame; WaitForSeconds waits game time.
        private static void Advance(Routine routine)
        {
            try
            {
                if (!routine.body.MoveNext())
                {
                    routine.done = true;
                    return;
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                routine.done = true;
                return;
            }
            // Only WaitForSeconds holds a routine back by game time; any other yielded value, a
            // nested IEnumerator included, waits just one frame, whereas Unity runs a yielded
            // IEnumerator or Coroutine to its end before resuming.
            WaitForSeconds wait = routine.body.Current as WaitForSeconds;
            routine.wakeFrame = iFrame + 1;
            routine.wakeTime = wait == null ? 0 : dTime + wait.seconds;
        }

        private static void Call(MonoBehaviour behaviour, string methodName)
        {
            MethodInfo method = behaviour.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (method != null)
                Call(behaviour, method, null);
        }

        // An exception in a script is written out and the frame goes on, as in Unity.
        internal static void Call(MonoBehaviour behaviour, MethodInfo method, object[] args)
        {
            try
            {
                method.Invoke(behaviour, args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.bDestroyed)
                return;
            foreach (Transform child in go.transform.children.ToArray())
                DestroyNow(child.gameObject);
            foreach (Component component in go.components.ToArray())
                DestroyComponent(component);
            go.bDestroyed = true;
            go.transform.SetParent(null, false);
            objects.Remove(go);
        }

        private static void DestroyComponent(Component component)
        {
            if (component is MonoBehaviour behaviour)
                Call(behaviour, "OnDestroy");
            component.bDestroyed = true;
            if (component is not Transform)
                component.gameObject.components.Remove(component);
        }
    }
}
