// Stand-in for Unity (PlayerPrefs, scenes, Resources, Debug, Gizmos, Application, attributes): a plain replacement so the game's scripts build and run outside the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> prefs = new Dictionary<string, object>();
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void SetFloat(string key, float value) => prefs[key] = value;
        public static int GetInt(string key, int defaultValue = 0) => prefs.TryGetValue(key, out object v) && v is int i ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => prefs.TryGetValue(key, out object v) && v is float f ? f : defaultValue;
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static void DeleteKey(string key) => prefs.Remove(key);
        public static void DeleteAll() => prefs.Clear();
        /// <summary>
        /// Save does nothing here and prefs live only in this process's memory, unlike Unity, which
        /// keeps them on disk across runs.
        /// </summary>
        public static void Save()
        {
        }
    }

    // Reads what the game ships under Resources/: "x.prefab" (the stand-in's text format: one GameObject a line, two spaces of indent
    // a child level, "Name: Component, Component") gives a GameObject asset; "x.txt" gives a TextAsset; anything else null.
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object => Load(path) as T;

        public static Object Load(string path)
        {
            if (cache.TryGetValue(path, out Object o))
            {
                return o;
            }
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (File.Exists(file + ".prefab"))
            {
                var stack = new List<GameObject>();
                foreach (string line in File.ReadAllLines(file + ".prefab").Where(l => l.Trim() != ""))
                {
                    int depth = (line.Length - line.TrimStart().Length) / 2;
                    string[] parts = line.Trim().Split(':', 2);
                    var g = new GameObject(parts[0].Trim(), false);
                    foreach (string type in parts.Length > 1 ? parts[1].Split(',').Select(s => s.Trim()).Where(s => s != "") : new string[0])
                    {
                        g.AddComponent(AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(type) ?? a.GetType("UnityEngine." + type)).First(t => t != null));
                    }
                    stack.RemoveRange(depth, stack.Count - depth);
                    g.transform.SetParent(depth > 0 ? stack[depth - 1].transform : null, false);
                    stack.Add(g);
                }
                o = stack[0];
            }
            else if (File.Exists(file + ".txt"))
            {
                o = new TextAsset(File.ReadAllText(file + ".txt")) { name = Path.GetFileName(path) };
            }
            return cache[path] = o;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;
        public string text { get; }
        public override string ToString() => text;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine(message);
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which shows the line in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
        public static void DrawWireSphere(Vector3 center, float radius)
        {
        }
    }

    public static class Application
    {
        /// <summary>
        /// Always true here, while Unity gives false in the editor outside play mode.
        /// </summary>
        public static bool isPlaying => true;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    // LoadScene takes effect at the end of the frame: the scene's objects are destroyed, the named scene becomes active.
    public static class SceneManager
    {
        public static List<string> scenesInBuild = new List<string>();
        static Scene active;
        static Scene? pending;

        public static Scene GetActiveScene() => active;
        /// <summary>
        /// Any name is taken here, one outside scenesInBuild getting index -1, and the new scene
        /// brings no objects. Unity logs an error for a scene not in the build and loads a scene's
        /// objects.
        /// </summary>
        public static void LoadScene(string sceneName) => pending = new Scene { name = sceneName, buildIndex = scenesInBuild.IndexOf(sceneName) };
        public static void LoadScene(int sceneBuildIndex) =>
            pending = new Scene { name = sceneBuildIndex >= 0 && sceneBuildIndex < scenesInBuild.Count ? scenesInBuild[sceneBuildIndex] : "Scene " + sceneBuildIndex, buildIndex = sceneBuildIndex };

        internal static void EndFrame()
        {
            if (pending is Scene s)
            {
                pending = null;
                foreach (GameObject g in GameObject.scene.Where(g => g.transform.parent == null).ToArray())
                {
                    g.Kill();
                }
                active = s;
            }
        }

        internal static void Reset()
        {
            pending = null;
            active = new Scene { name = scenesInBuild.Count > 0 ? scenesInBuild[0] : "" };
        }
    }
}
