using UnityEngine;
using Xunit;

// The engine's state is static, as in Unity: tests run one at a time, each on a fresh scene.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class SceneTest
{
    protected SceneTest()
    {
        HostLoop.Reset();
    }
}
