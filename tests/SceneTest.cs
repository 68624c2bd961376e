using System;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

// The engine's state is static, as in Unity: tests run one at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest
{
    protected SceneTest()
    {
        // Runs before each derived constructor, so every test builds its scene on cleared static
        // state.
        HostLoop.Reset();
    }

    // A T on a new root at pos, activated once built: the Types in fields are added first, then the name/value pairs are set.
    internal static T Add<T>(Vector3 pos, params object[] fields) where T : Component
    {
        GameObject g = Level.Make(typeof(T).Name, null, pos, fields.OfType<Type>().ToArray());
        T c = Level.Set(g.AddComponent<T>(), fields.Where(f => !(f is Type)).ToArray());
        g.SetActive(true);
        return c;
    }

    // The line the actor's speech box shows.
    internal static string Said(Actor actor) =>
        ((Speech)typeof(Actor).GetField("speech", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(actor)).GetComponent<TMP_Text>().text ?? "";
}
