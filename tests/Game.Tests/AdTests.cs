using SDK;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class AdTests
    {
        [Fact]
        public void DummyAd_is_always_ready_and_pays_a_reward_once()
        {
            World.Start();
            var adapter = new AdAdapter();
            Assert.True(adapter.IsAdReady2Show(AdName.DoubleAd, out var info));
            var paid = 0;
            info.onReward = () => paid++;
            adapter.ShowAd(AdName.DoubleAd);
            adapter.ShowAd(AdName.DoubleAd);
            Assert.Equal(1, paid);

            info.onReward = () => paid++;
            adapter.OnAdReward(info);
            adapter.OnAdReward(info);
            Player.RunFrames(2);
            Assert.Equal(2, paid);
        }
    }
}
