// Stand-in for Unity (camera, screen, cursor, light, materials, meshes, renderers, particles, animator, audio, textures): a plain replacement so the game's scripts build and run outside the engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 here, whatever the window; Unity reports the real screen or window
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public enum CursorLockMode { None, Locked }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60, nearClipPlane = 0.3f;
        public int cullingMask = -1;

        public static Camera main => Array.Find(FindObjectsByType<Camera>(FindObjectsSortMode.None), c => c.enabled && c.CompareTag("MainCamera"));

        public Ray ScreenPointToRay(Vector3 position)
        {
            float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            var d = new Vector3((position.x / Screen.width * 2 - 1) * t * Screen.width / Screen.height, (position.y / Screen.height * 2 - 1) * t, 1);
            return new Ray(transform.position + transform.rotation * d * nearClipPlane, transform.rotation * d);
        }
    }

    public class Light : Behaviour
    {
        public float intensity = 1;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        /// <summary>
        /// Every name yields a new Shader here, never null; Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
        public static int PropertyToID(string name) => ids.TryGetValue(name, out int id) ? id : ids[name] = ids.Count + 1;
    }

    public class Material : Object
    {
        readonly Dictionary<int, Color> colors = new Dictionary<int, Color>();
        readonly HashSet<string> keywords = new HashSet<string>();
        public Shader shader;
        public Vector2 mainTextureOffset;
        public Vector2 mainTextureScale = Vector2.one;

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public void SetColor(string name, Color value) => colors[Shader.PropertyToID(name)] = value;
        public void SetColor(int nameID, Color value) => colors[nameID] = value;
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public Color GetColor(int nameID) => colors.TryGetValue(nameID, out Color c) ? c : Color.white;
        /// <summary>
        /// The value is dropped here; Unity stores it on the material.
        /// </summary>
        public void SetFloat(string name, float value)
        {
        }
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => keywords.Contains(keyword);
    }

    public class Texture2D : Object
    {
    }

    public class Mesh : Object
    {
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Both accessors share one mesh here; Unity's mesh getter gives the filter its own copy of
        /// the shared mesh.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] materials = new Material[1];
        /// <summary>
        /// The getter returns the first array element itself here; Unity's gives the renderer its
        /// own copy of that material.
        /// </summary>
        public Material material { get => materials[0]; set => materials = new[] { value }; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[2];
        public float startWidth = 1, endWidth = 1;
        public Color startColor = Color.white, endColor = Color.white;
        public int positionCount { get => points.Length; set => Array.Resize(ref points, value); }
        public void SetPosition(int index, Vector3 position) => points[index] = position;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        float Get(string name) => values.TryGetValue(name, out float v) ? v : 0;
        public void SetTrigger(string name) => values[name] = 1;
        public bool GetBool(string name) => Get(name) != 0;
    }

    public class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool isPlaying { get; private set; }
        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;

        /// <summary>
        /// Nothing plays here; Unity plays the clip once on this source.
        /// </summary>
        public void PlayOneShot(AudioClip clip)
        {
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            var go = new GameObject("One shot audio");
            go.transform.position = position;
            AudioSource s = go.AddComponent<AudioSource>();
            s.clip = clip;
            s.Play();
            Destroy(go, clip ? clip.length : 0);
        }
    }
}
