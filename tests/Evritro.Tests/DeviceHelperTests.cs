/*
 * Exercises small device and network helper components against a simulated engine. Each test
 * builds its objects through TestWorld.Build, advances time with EngineHost frame or second
 * counts, and then checks scene state or the captured EngineHost.LogLines. The constructor resets
 * TestWorld before every test, so objects and log lines from one test do not reach the next. The
 * GetIP test alone reads the real machine's network interfaces rather than the simulated world.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Evritro.Device;
using Evritro.Networking;
using UnityEngine;
using Utils;
using Xunit;

namespace Evritro.Tests
{
    /// <summary>Job 36: the device helpers; job 24: the network helpers. The development helpers
    /// are empty.</summary>
    public class DeviceHelperTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this reset runs before every
        /// test.
        /// </summary>
        public DeviceHelperTests() => TestWorld.Reset();

        [Fact]
        public void WarmupMaterialsDrawsEachMaterialOnATinyQuadForOneFrame()
        {
            // The two materials use different shaders, so the assertion below can tell them apart
            // and check their order.
            var materials = new[] { new Material(Shader.Find("Cave")), new Material(Shader.Find("Laser")) };
            TestWorld.Build(() => new GameObject("Warmup").AddComponent<WarmupMaterials>().With("_materials", materials));

            // After one frame the quads exist; the second frame below must remove them all, which
            // is the "one frame" in the test name.
            EngineHost.RunFrames(1);
            var quads = Object.FindObjectsOfType<MeshRenderer>();
            // Assert.Equal on sequences compares element by element, so the renderers must come
            // back in the same order as the materials array.
            Assert.Equal(materials, quads.Select(q => q.sharedMaterial));
            // Each quad must have a uniform scale of 0.01.
            Assert.All(quads, q => Assert.Equal(new Vector3(0.01f, 0.01f, 0.01f), q.transform.localScale));

            EngineHost.RunFrames(1);
            Assert.Empty(Object.FindObjectsOfType<MeshRenderer>());
        }

        [Fact]
        public void ShaderWarmupWarmsTheAndroidCollectionOnceAndNotWhenDisabled()
        {
            // Only the first collection is given a shader count, 12, and that count must appear in
            // the log line below; the second collection is left empty.
            ShaderVariantCollection android = new ShaderVariantCollection { name = "Android" }.With("m_ShaderCount", 12), other = new ShaderVariantCollection();
            var warmups = TestWorld.Build(() => new[]
            {
                new GameObject("Warmup").AddComponent<ShaderWarmup>().With("_androidCollection", android),
                new GameObject("Off").AddComponent<ShaderWarmup>().With("_androidCollection", other).With("_enabled", false),
            });

            // Concat lists each component twice, so Warmup runs twice on each. The single log line
            // shows that the second call on the enabled one does nothing more, and the disabled
            // one never warms its collection.
            foreach (var warmup in warmups.Concat(warmups)) warmup.Warmup();
            Assert.True(android.isWarmedUp);
            Assert.False(other.isWarmedUp);
            Assert.Single(EngineHost.LogLines, "Log: [ShaderWarmup] Warming up 12 shaders in Android");
        }

        [Fact]
        public void ResonanceSpatializeFixerSpatializesOnlyWhilePlaying()
        {
            var source = TestWorld.Build(() =>
            {
                var go = new GameObject("Sfx");
                var s = go.AddComponent<AudioSource>();
                // The source has a clip so that Play below can set it playing.
                s.clip = new AudioClip();
                s.spatialize = true;
                go.AddComponent<ResonanceSpatializeFixer>();
                return s;
            });

            // The source starts with spatialize true but is not playing, so a single frame is
            // enough for the fixer to turn it off.
            EngineHost.RunFrames(1);
            Assert.False(source.spatialize);
            source.Play();
            EngineHost.RunFrames(1);
            Assert.True(source.spatialize);
            source.Stop();
            EngineHost.RunFrames(1);
            Assert.False(source.spatialize);
        }

        [Fact]
        public void LoadNextScenesLoadsOnlyAfterTheFirstFrame()
        {
            var built = 0;
            EngineHost.RegisterScene("Main", () => built++);
            TestWorld.Build(() => new GameObject("Loader").AddComponent<LoadNextScenes>().With("_loadNext", TestWorld.Loader("LoadMain", "Main")));

            // After the first frame the scene callback has still not run. RunUntil must then see
            // exactly one build within its limit of 3.
            EngineHost.RunFrames(1);
            Assert.Equal(0, built);
            Assert.True(EngineHost.RunUntil(() => built == 1, 3));
        }

        [Fact]
        public void TestSaysHiAndWarnWhenAwakeNamesItsObject()
        {
            var test = TestWorld.Build(() =>
            {
                new GameObject("Probe").AddComponent<WarnWhenAwake>();
                return new GameObject("Tester").AddComponent<Test>();
            });
            // SayHi is called directly. The Probe's line, which carries its object name, is logged
            // when it wakes during Build.
            test.SayHi();

            Assert.True(TestWorld.Logged("Log: AWAKE: Probe"));
            Assert.True(TestWorld.Logged("Log: hello"));
        }

        [Fact]
        public void MultiCastLockHoldsOneLockWhileActiveAndReleasesItWhenStoppedOrDeactivated()
        {
            var multicast = TestWorld.Build(() => new GameObject("Multicast").AddComponent<MultiCastLock>());
            // One frame runs first, so the component has been through its startup before locks are
            // requested.
            EngineHost.RunFrames(1);
            multicast.StartAcquiringLocks();

            // Three seconds of acquiring still yields a single acquire line, so the lock is held
            // rather than taken again.
            EngineHost.RunSeconds(3f);
            Assert.Single(EngineHost.LogLines, l => l.StartsWith("Android: acquire createMulticastLock(unityMulticast)"));
            multicast.StopAcquiringLocks();
            // 1.1 s after stopping, exactly one release has been logged.
            EngineHost.RunSeconds(1.1f);
            Assert.Single(EngineHost.LogLines, l => l.StartsWith("Android: release createMulticastLock(unityMulticast)"));

            // Deactivated while acquiring, it releases its lock, and acquires a new one once active again.
            multicast.StartAcquiringLocks();
            EngineHost.RunFrames(1);
            multicast.gameObject.SetActive(false);
            EngineHost.RunFrames(1);
            // Two releases in all: one from StopAcquiringLocks and one from deactivating while
            // acquiring.
            Assert.Equal(2, EngineHost.LogLines.Count(l => l.StartsWith("Android: release createMulticastLock(unityMulticast)")));
            multicast.gameObject.SetActive(true);
            EngineHost.RunFrames(1);
            // Three acquires in all: the first start, the restart before deactivation and the one
            // on reactivation.
            Assert.Equal(3, EngineHost.LogLines.Count(l => l.StartsWith("Android: acquire createMulticastLock(unityMulticast)")));
        }

        [Fact]
        public void GetIPGivesOneOfThisMachinesAddressesOfTheAskedFamily()
        {
            // Every unicast address on every local interface; the address GetIP returns must be
            // one of these.
            var own = NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses).Select(a => a.Address).ToList();
            // Each game family value is paired with the framework AddressFamily its parsed address
            // must have.
            foreach (var (family, kind) in new[] { (ADDRESSFAM.IPv4, AddressFamily.InterNetwork), (ADDRESSFAM.IPv6, AddressFamily.InterNetworkV6) })
            {
                var address = IPAddress.Parse(IPManager.GetIP(family));
                Assert.Equal(kind, address.AddressFamily);
                Assert.Contains(address, own);
            }
        }
    }
}
