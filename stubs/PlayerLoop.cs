/*
 * Stand-in for the Unity player that runs a scene, which is not rebuilt here. The host builds the
 * scene's objects, then calls Frame about 60 times a second and Quit at the end. Each frame calls
 * Start once on every new behaviour (an IEnumerator Start runs as a coroutine), then Update,
 * resumes the coroutines that yielded in an earlier frame, calls OnGUI, and last destroys what
 * Destroy marked, with OnDestroy. Messages are found by name, private ones too; an exception in
 * one is logged and the frame goes on, as in Unity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        private static readonly List<GameObject> scene = new List<GameObject>();
        private static readonly List<Object> doomed = new List<Object>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static double lastFrame = -1;
        internal static int frameCount;

        internal static void Add(GameObject gameObject)
        {
            scene.Add(gameObject);
        }

        internal static IEnumerable<Component> Components()
        {
            return scene.SelectMany(gameObject => gameObject.components).ToList();
        }

        internal static void Destroy(Object obj)
        {
            if (!doomed.Contains(obj))
                doomed.Add(obj);
        }

        public static void Frame()
        {
            double now = clock.Elapsed.TotalSeconds;
            Time.deltaTime = lastFrame < 0 ? 0 : (float)Math.Min(now - lastFrame, 1 / 3.0);
            Time.time += Time.deltaTime;
            lastFrame = now;
            frameCount++;

            var behaviours = Components().OfType<MonoBehaviour>().ToList();
            foreach (var behaviour in behaviours.Where(b => !b.started))
            {
                behaviour.started = true;
                var routine = Call(behaviour, "Start") as IEnumerator;
                if (routine != null)
                    behaviour.StartCoroutine(routine);
            }
            foreach (var behaviour in behaviours)
                Call(behaviour, "Update");
            foreach (var behaviour in behaviours)
                behaviour.ResumeCoroutines();
            GUI.drawn.Clear();
            foreach (var behaviour in behaviours)
                Call(behaviour, "OnGUI");
            DestroyDoomed();
        }

        /// <summary>Quits the scene: OnApplicationQuit on every behaviour, then OnDestroy on every object.</summary>
        public static void Quit()
        {
            foreach (var behaviour in Components().OfType<MonoBehaviour>())
                Call(behaviour, "OnApplicationQuit");
            foreach (var gameObject in scene)
                Destroy(gameObject);
            DestroyDoomed();
        }

        private static void DestroyDoomed()
        {
            while (doomed.Count > 0)
            {
                var obj = doomed[0];
                doomed.RemoveAt(0);
                var gameObject = obj as GameObject;
                var components = gameObject != null ? gameObject.components.ToList() : new List<Component> { (Component)obj };
                obj.destroyed = true;
                scene.Remove(gameObject);
                foreach (var component in components)
                {
                    component.destroyed = true;
                    component.gameObject.components.Remove(component);
                    Call(component, "OnDestroy");
                }
            }
        }

        /// <summary>Calls a message by name if the component has it; returns what it returned.</summary>
        internal static object Call(Component component, string message, params object[] args)
        {
            var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null || method.GetParameters().Length != args.Length)
                return null;
            try
            {
                return method.Invoke(component, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.Log(e.InnerException);
                return null;
            }
        }
    }
}
