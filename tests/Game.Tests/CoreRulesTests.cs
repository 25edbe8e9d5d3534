using Core;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
    public class CoreRulesTests
    {
        [Fact]
        public void PickArray_picks_first_in_sequence_wrapping_or_at_random_within_bounds()
        {
            World.Start();
            var one = new PickArray<int> { type = PickArray<int>.PickType.One, array = new[] { 7, 8 } };
            Assert.Equal(new[] { 7, 7 }, new[] { one.Pick(), one.Pick() });
            var seq = new PickArray<int> { type = PickArray<int>.PickType.Seq, array = new[] { 1, 2, 3 } };
            Assert.Equal(new[] { 1, 2, 3, 1 }, new[] { seq.Pick(), seq.Pick(), seq.Pick(), seq.Pick() });
            var random = new PickArray<int> { type = PickArray<int>.PickType.Random, array = new[] { 4, 5 } };
            for (var i = 0; i < 50; i++) Assert.Contains(random.Pick(), random.array);
            // A sequential pick from an empty array gives the element type's default, 0, rather
            // than throwing.
            Assert.Equal(0, new PickArray<int> { type = PickArray<int>.PickType.Seq, array = new int[0] }.Pick());
        }

        [Fact]
        public void Timers_fire_on_time_and_carry_the_overshoot()
        {
            World.Start();
            var cd = new DeltaTimeCd(1f);
            Assert.False(cd.Update(0.6f));
            Assert.True(cd.Update(0.6f));
            // 0.6 + 0.6 = 1.2 against a length of 1, so the timer fires and keeps the 0.2
            // overshoot for the next round.
            Assert.Equal(0.2f, cd.timer, 3);
            Assert.True(new DeltaTimeCd(0f).Update(0f));

            var inCd = new TimeCd(1f);
            Assert.False(inCd.IsInCd());
            inCd.StartCd();
            Player.FrameStep = 0.5f;
            Player.RunFrames(1);
            Assert.True(inCd.IsInCd());
            Player.RunFrames(2);
            // With 0.5-second frames, the cooldown is still running after one frame and has ended
            // after three frames in all.
            Assert.False(inCd.IsInCd());

            var cooldown = new Cooldown { length = 2 };
            var fired = 0;
            cooldown.onReady += () => fired++;
            Assert.False(cooldown.JustReady());
            // The first JustReady reports false and the second reports true, and Update then fires
            // onReady exactly once.
            Assert.True(cooldown.JustReady());
            Assert.True(cooldown.Update());
            Assert.Equal(1, fired);
        }

        [Fact]
        public void An_actor_that_unregisters_a_later_actor_during_its_update_leaves_the_rest_updating()
        {
            World.Start();
            var engine = new ActorEngine();
            var first = new GameCode.CountdownController(0f);
            var second = new GameCode.CountdownController(5f);
            var third = new GameCode.CountdownController(5f);
            engine.AddController(first);
            engine.AddController(second);
            engine.AddController(third);
            first.TimeoutEvent += () => engine.RemoveController(second);

            engine.OnUpdate(0.5f);

            Assert.False(engine.IsRegistered(second));
            // The first controller times out on this update and removes the second, yet the third
            // still advances: 0.5 of its 5 gives 0.1.
            Assert.Equal(0.1f, third.Percent, 3);
        }
    }
}
