// Stand-in for Unity (the host's loop, Time, coroutines and their yield instructions): a plain replacement so the game's scripts build and run outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    // The stand-in's own class, not Unity's: it plays the engine's loop for the host (example, tests).
    public static class HostLoop
    {
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string name, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(Object obj, float at)> destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
        static float fixedTime;

        // One frame: input, Starts, fixed steps (FixedUpdate, physics, WaitForFixedUpdate), Update, coroutines and Invokes, LateUpdate,
        // then pending Destroys and a pending scene load.
        public static void Frame(float dt = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = dt * Time.timeScale;
            Time.time += Time.deltaTime;
            InputSystem.InputSystem.Update();
            Starts();
            // Nothing caps how many fixed steps one frame runs, unlike Unity, which limits the
            // time fed to them by Time.maximumDeltaTime.
            for (fixedTime += Time.deltaTime; fixedTime >= Time.fixedDeltaTime - 1e-6f; fixedTime -= Time.fixedDeltaTime)
            {
                float frameDelta = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Starts();
                // Time.time keeps the frame's value during these steps, while Unity reports
                // Time.fixedTime inside FixedUpdate.
                Each("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                Resume(c => c.wait is WaitForFixedUpdate);
                Time.deltaTime = frameDelta;
            }
            Starts();
            Each("Update");
            foreach (var i in invokes.Where(i => Time.time >= i.at).ToArray())
            {
                invokes.Remove(i);
                if (!i.owner.dead)
                {
                    Call(i.owner, i.name);
                }
            }
            Resume(c => c.wait switch
            {
                WaitForFixedUpdate _ => false,
                WaitForSeconds w => Time.frameCount > c.frame && Time.time >= c.until,
                Coroutine o => o.done,
                _ => Time.frameCount > c.frame
            });
            Each("LateUpdate");
            foreach (var d in destroys.Where(d => Time.time >= d.at).ToArray())
            {
                destroys.Remove(d);
                Object.DestroyImmediate(d.obj);
            }
            SceneManager.EndFrame();
        }

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (double t = 0; t < seconds - 1e-6; t += dt)
            {
                Frame(dt);
            }
        }

        // For tests: drops every object at once (no messages) and every static state of the stand-in.
        public static void Reset()
        {
            foreach (GameObject g in GameObject.scene)
            {
                g.dead = true;
                g.components.ForEach(c => c.dead = true);
            }
            GameObject.scene.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroys.Clear();
            fixedTime = 0;
            Time.frameCount = 0;
            Time.time = Time.deltaTime = 0;
            Time.timeScale = 1;
            Time.fixedDeltaTime = 0.02f;
            PlayerPrefs.DeleteAll();
            InputSystem.InputSystem.Reset();
            Cursor.lockState = CursorLockMode.None;
            AudioListener.pause = false;
            SceneManager.Reset();
            Resources.cache.Clear();
            Random.InitState(0);
        }

        // The scene's deserialization: sets a field (any visibility, base types searched) by name.
        public static void Set(object target, string field, object value)
        {
            FieldInfo f = null;
            for (Type t = target.GetType(); t != null && f == null; t = t.BaseType)
            {
                f = t.GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            if (f == null)
            {
                throw new MissingFieldException(target.GetType().Name, field);
            }
            if (value != null && !f.FieldType.IsInstanceOfType(value))
            {
                value = f.FieldType.GetMethod("op_Implicit", new[] { value.GetType() })?.Invoke(null, new[] { value }) ?? Convert.ChangeType(value, f.FieldType);
            }
            f.SetValue(target, value);
        }

        static void Starts()
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (!b.began && b.running)
                {
                    b.began = true;
                    Call(b, "Start");
                }
            }
        }

        static void Each(string message)
        {
            foreach (Behaviour b in behaviours.ToArray())
            {
                if (b.began && b.running)
                {
                    Call(b, message);
                }
            }
        }

        // Finds a message by name (any visibility, inherited) and calls it; a coroutine it returns is started.
        internal static void Call(Object target, string name, params object[] args)
        {
            MethodInfo m = Method(target.GetType(), name, args.Length) ?? (args.Length == 1 ? Method(target.GetType(), name, 0) : null);
            object r = m?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, m.GetParameters().Length == 0 ? null : args, null);
            if (r is IEnumerator e && target is MonoBehaviour mb)
            {
                mb.StartCoroutine(e);
            }
        }

        static MethodInfo Method(Type type, string name, int count)
        {
            if (!methods.TryGetValue((type, name, count), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                {
                    m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(i => i.Name == name && i.GetParameters().Length == count);
                }
                methods[(type, name, count)] = m;
            }
            return m;
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine { owner = owner };
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        // Runs a coroutine to its next yield; a yielded IEnumerator runs nested.
        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                IEnumerator e = c.stack.Peek();
                if (!e.MoveNext())
                {
                    c.stack.Pop();
                    c.done |= c.stack.Count == 0;
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator n)
                {
                    c.stack.Push(n);
                    continue;
                }
                c.wait = y;
                c.frame = Time.frameCount;
                c.until = Time.time + ((y as WaitForSeconds)?.seconds ?? 0);
                return;
            }
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in coroutines.ToArray())
            {
                c.done |= c.owner.dead;
                if (!c.done && ready(c))
                {
                    Step(c);
                }
            }
            coroutines.RemoveAll(c => c.done);
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int frame;
        internal float until;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }
}
