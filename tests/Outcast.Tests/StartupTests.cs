using UnityEngine;
using Xunit;

namespace Outcast.Tests
{
    public class StartupTests : EngineTest
    {
        [Fact]
        public void PreOrderBonusIsNotGrantedWithoutTheGoldFile()
        {
            Assert.False(OutcastDLCManager.CheckPreOrderBonus());
        }

        [Fact]
        public void PulsingScaleBreathesThroughThePlayerLoop()
        {
            PulsingScale pulsing = new GameObject("Pulse").AddComponent<PulsingScale>();
            RunFrames(3);
            Vector3 scale = pulsing.transform.localScale;
            float expected = 1.05f + 0.05f * Mathf.Sin(30.0f * 3 * Time.deltaTime);
            Assert.Equal(expected, scale.x, 4);
            Assert.Equal(1.0f, scale.z);
        }
    }
}
