using System.Collections;
using UnityEngine;
using Xunit;

// The engine stand-in keeps one world in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class EngineTests
{
    public EngineTests() => EngineHost.Reset();

    // A test-only behaviour holding references into its own hierarchy.
    public class Holder : MonoBehaviour
    {
        /// <summary>
        /// Each field points into the holder's own hierarchy, so the Instantiate test can check
        /// that the copy points at its own parts rather than the original's.
        /// </summary>
        public GameObject part;
        public Holder self;
        public GameObject[] parts;
        public int woken;
        /// <summary>
        /// Awake runs once for each wake. Because the count is copied with the other fields, a copy
        /// reports the original's count plus one.
        /// </summary>
        void Awake() => woken++;
    }

    [Fact]
    public void GiddyParticleTurnsAtItsSpeedEachUpdate()
    {
        var giddy = new GameObject("giddy").AddComponent<Particle_Zombie_Giddy>();
        giddy.rotSpeed = 90;
        EngineHost.Step(30);
        // At 90 degrees per second, 30 steps give 45 degrees, which implies each step advances
        // 1/60 s: 30 × 1/60 × 90 = 45.
        Assert.Equal(45f, giddy.transform.eulerAngles.y, 2);
        Time.timeScale = 0f;
        // With a time scale of 0 the scaled delta is 0, so 30 more steps leave the angle at 45.
        EngineHost.Step(30);
        Assert.Equal(45f, giddy.transform.eulerAngles.y, 2);
    }

    [Fact]
    public void TeleportHoleStaysItsLifetimeThenShrinksAndIsPutAway()
    {
        var hole = new GameObject("hole").AddComponent<TeleportBeaconFxHandler>();
        hole.transform.localScale = Vector3.one * 2f;
        hole.setLifetime(1f, 0.5f, 0.25f);
        // At 1/60 s per step, 59 steps stay just under the 1 s first argument, so the scale is
        // still untouched at 2.
        EngineHost.Step(59);
        Assert.Equal(2f, hole.transform.localScale.x, 4);
        // After 75 steps (1.25 s) the hole is expected to be partway through shrinking and still
        // active.
        EngineHost.Step(16);
        Assert.InRange(hole.transform.localScale.x, 0.5f, 1.5f);
        Assert.True(hole.gameObject.activeSelf);
        // After 95 steps the hole is expected to be deactivated and left at close to a quarter of
        // its starting scale of 2.
        EngineHost.Step(20);
        Assert.False(hole.gameObject.activeSelf);
        Assert.InRange(hole.transform.localScale.x, 0.5f, 0.6f);
    }

    [Fact]
    public void InstantiatePointsTheCopyAtItsOwnParts()
    {
        var root = new GameObject("root");
        var part = new GameObject("part");
        part.transform.SetParent(root.transform, false);
        var h = root.AddComponent<Holder>();
        h.part = part;
        h.self = h;
        h.parts = new[] { part, root };
        // The copy is placed at z = 5. Fields pointing into the original hierarchy must be
        // redirected to the matching objects in the copy.
        var copy = Object.Instantiate(h, new Vector3(0f, 0f, 5f), Quaternion.identity);
        Assert.NotSame(h, copy);
        Assert.Same(copy.transform.GetChild(0).gameObject, copy.part);
        Assert.Same(copy, copy.self);
        Assert.Same(copy.gameObject, copy.parts[1]);
        // The array is expected to be a new array, not the same one shared with the original.
        Assert.NotSame(h.parts, copy.parts);
        // The copy starts from the original's count, then wakes once itself.
        Assert.Equal(2, copy.woken);
        // The child keeps its zero local offset, so it follows the copy's root to world z = 5.
        Assert.Equal(5f, copy.part.transform.position.z, 4);
    }

    [Fact]
    public void DestroyTakesEffectAtTheEndOfTheFrameAndEndsCoroutines()
    {
        var h = new GameObject("h").AddComponent<Holder>();
        int ticks = 0;
        IEnumerator Tick() { while (true) { ticks++; yield return null; } }
        h.StartCoroutine(Tick());
        Object.Destroy(h.gameObject);
        // Destroy is deferred, so the object still compares as not null until the frame ends.
        Assert.True(h != null);
        EngineHost.Step();
        Assert.True(h == null);
        EngineHost.Step(3);
        // The count of 2 covers the run at StartCoroutine and the frame in which the object is
        // destroyed. No ticks are expected in the three frames after that.
        Assert.Equal(2, ticks);
    }
}
