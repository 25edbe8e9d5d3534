/*
 * Drives the merge-ball mini-game through the frame loop, from a minimal prefab hierarchy that
 * Build assembles on an inactive root. StartMiniGame activates that root, attaches a Host that
 * records payouts, applies the single config, runs one frame and then starts play. Each test waits
 * for the hanging ball with WaitForHangingBall and releases it with Tap or raw pointer events. It
 * then checks the live balls (found by FindObjectsOfType, so pooled inactive balls drop out),
 * merges, the score text and the Host's payouts. A test and the core share state only through the
 * Host assigned as the core's Extension.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using MiniGame;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    /// <summary>Job 28, the merge-ball mini-game: MiniGameCore's rules for spawning, merging and reaping, run on the frame loop.</summary>
    public class MiniGameTests
    {
        /// <summary>The host app's side of the mini-game (HotelMiniGame in the game): pays out what the mini-game reports.</summary>
        private sealed class Host : IMiniGameExtension
        {
            /// <summary>
            /// Returned by GetExternalEarn. The reaping test sets it to 5 with a config earn of 2
            /// and expects 10 per reap.
            /// </summary>
            public float externalEarn = 5;
            /// <summary>
            /// Every value the core reports through OnOutput, in order, so tests can compare the
            /// whole payout sequence including capped and skipped ones.
            /// </summary>
            public readonly List<float> paid = new List<float>();

            /// <summary>
            /// The other callbacks do nothing, so only OnOutput and GetExternalEarn affect the
            /// tests.
            /// </summary>
            public void OnCallDestroy() { }
            public void OnOutput(float value) => paid.Add(value);
            public void OnClickClose() { }
            public float GetExternalEarn() => externalEarn;
            public void OnClickIntro() { }
        }

        /// <summary>
        /// Must match both the id of the config entry Build creates and the key suffix of the
        /// stored reap date that the reaping test rewrites.
        /// </summary>
        private const int ConfigId = 1;

        /// <summary>
        /// The mini-game started as HotelMiniGame starts it, on its prefab (see <see cref="Build"/>).
        /// </summary>
        private static MiniGameCore StartMiniGame(Host host, float maxEarn = 100, float earn = 1, bool reapable = true)
        {
            var root = new GameObject("MiniGame");
            // Built inactive so that Unity defers each added component's Awake and OnEnable until
            // every serialized field is set, as happens when a prefab is instantiated.
            root.SetActive(false);
            var core = Build(root, maxEarn, earn, reapable);
            root.SetActive(true);

            // The host is attached before SetConfig and StartGame, so every payout made during
            // play lands in host.paid.
            core.Extension = host;
            core.SetConfig(ConfigId);
            // One frame lets the built components run their Start before the game begins.
            Player.RunFrames(1);
            core.StartGame();
            return core;
        }

        /// <summary>
        /// The mini-game's prefab as its code expects it, built on root. Level 0 balls (size 1, reapable unless told
        /// otherwise) are the only spawnable ones; two of them merge into level 1 (size 31).
        /// </summary>
        internal static MiniGameCore Build(GameObject root, float maxEarn = 100, float earn = 1, bool reapable = true, int configId = ConfigId)
        {
            var core = root.AddComponent<MiniGameCore>();
            root.AddComponent<AudioSource>();
            // The clip list is empty rather than null, as a saved prefab's arrays load.
            root.AddComponent<MiniGameSound>().clips = new AudioClip[0];
            core.spawnPoint = Child(root, "SpawnPoint").transform;
            // The first ball is asserted to appear exactly here.
            core.spawnPoint.position = new Vector3(0, 3, 0);
            core.deadline = Child(root, "Deadline").AddComponent<SpriteRenderer>();
            core.gameCamera = Child(root, "Camera").AddComponent<Camera>();
            core.edgeLeft = Child(root, "Left").AddComponent<BoxCollider2D>();
            core.edgeRight = Child(root, "Right").AddComponent<BoxCollider2D>();
            core.edgeTop = Child(root, "Top").AddComponent<BoxCollider2D>();
            core.edgeBottom = Child(root, "Bottom").AddComponent<BoxCollider2D>();
            // One config only, so SetConfig(configId) has exactly one entry to find.
            core.configs = new[] { new MiniGame.Config { id = configId, maxEarn = maxEarn, earn = earn } };
            // Two levels. Id 0 (size 1) is reapable per the flag, and id 1 (size 31) never is. The
            // score of "31" after one merge is level 1's size.
            core.balls = new[] { BallPrefab(0, 1, reapable), BallPrefab(1, 31, false) };
            // The only merge rule is 0 + 0 → 1. Id 1 has no rule, so a level-0 and a level-1 ball
            // do not merge.
            core.methods = new[] { new MergeMethod { sourceId = 0, resultId = 1 } };
            core.blowFxPrefab = new Transform[0];
            // The magnet test sets this to 0 so its merge completes within two frames. At 0.25 the
            // merge test allows up to 60 frames.
            core.mergeSpeed = 0.25f;

            var canvas = Child(root, "UI");
            canvas.AddComponent<Canvas>().scaleFactor = 1;
            var ui = canvas.AddComponent<MiniGameUI>();
            // The cast holds because adding a Canvas gives the object a RectTransform.
            ui.screenRect = (RectTransform)canvas.transform;
            ui.screen = Child(canvas, "Screen").AddComponent<RawImage>();
            ui.console = Child(canvas, "Console").AddComponent<Image>();
            ui.close = Child(canvas, "Close").AddComponent<Button>();
            ui.intro = Child(canvas, "Intro").AddComponent<Button>();
            ui.score = Child(canvas, "Score").AddComponent<TextMeshProUGUI>();
            ui.jumpScore = Child(canvas, "JumpScore").AddComponent<TextMeshProUGUI>();
            var end = Child(canvas, "End");
            // The end window starts hidden, as the game's end screen is not shown during play.
            end.SetActive(false);
            var endUi = end.AddComponent<MiniGameEndUI>();
            endUi.again = Child(end, "Again").AddComponent<Button>();
            endUi.score = Child(end, "Score").AddComponent<TextMeshProUGUI>();
            endUi.window = end.transform;
            // Tap and the drag test reach this component through
            // Singleton<MiniGameInputController>.instance.
            Child(root, "Input").AddComponent<MiniGameInputController>();
            return core;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // worldPositionStays is false, so children keep a local identity transform under their
            // parent.
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        private static MiniGameBall BallPrefab(int id, int size, bool reap)
        {
            // Each ball carries 2D physics and a renderer next to its MiniGameBall.
            var ball = Player.CreatePrefab("Ball" + id, typeof(Rigidbody2D), typeof(CircleCollider2D), typeof(SpriteRenderer), typeof(MiniGameBall))
                .GetComponent<MiniGameBall>();
            ball.id = id;
            ball.size = size;
            ball.reap = reap;
            ball.fxColor = "white";
            return ball;
        }

        /// <summary>The balls in play (the pools keep the others inactive).</summary>
        private static MiniGameBall[] Live() => UnityEngine.Object.FindObjectsOfType<MiniGameBall>();

        internal static MiniGameBall WaitForHangingBall(MiniGameBall other = null)
        {
            // Runs up to 200 frames until a draggable ball other than `other` is live, so the
            // previously released ball is not mistaken for the new one.
            Assert.True(Player.RunUntil(() => Live().Any(b => b.IsDraggable && b != other), 200));
            // Single fails if two balls are draggable at once, which also asserts that only one
            // ball hangs at a time.
            return Live().Single(b => b.IsDraggable);
        }

        /// <summary>A tap on the play area: with no ball under it, it releases the hanging ball.</summary>
        private static void Tap()
        {
            // Position (0,0) has no ball under it in these tests, so the click counts as a
            // release.
            Singleton<MiniGameInputController>.instance.OnPointerClick(new PointerEventData(EventSystem.current) { position = Vector2.zero });
        }

        [Fact]
        public void A_spawned_ball_hangs_until_released_and_the_next_comes_a_spawn_interval_later()
        {
            World.Start();
            var core = StartMiniGame(new Host());

            // The first ball is level 0, the only spawnable level, and hangs at the spawn point.
            var first = WaitForHangingBall();
            Assert.Single(Live());
            Assert.Equal(0, first.id);
            Assert.Equal(core.spawnPoint.position, first.transform.position);
            // 120 frames with the ball still hanging bring no second ball.
            Player.RunFrames(120);
            Assert.Single(Live());

            // After release the ball is no longer draggable. A new ball appears only later, so 60
            // frames on there is still one live ball.
            Tap();
            Player.RunFrames(60);
            Assert.False(first.IsDraggable);
            Assert.Single(Live());
            Assert.NotSame(first, WaitForHangingBall(first));
            Assert.Equal(2, Live().Length);
        }

        [Fact]
        public void Two_balls_of_one_level_merge_into_one_of_the_next_level_at_the_lower_place_and_score_its_size()
        {
            World.Start();
            var core = StartMiniGame(new Host());
            var first = WaitForHangingBall();
            Tap();
            var second = WaitForHangingBall(first);
            // Moves the first ball below the second. The merged ball is asserted to appear at this
            // lower position.
            first.transform.position = new Vector3(0.5f, -2, 0);

            Assert.True(core.TryMergeBalls(first, second));
            // With mergeSpeed 0.25 the level-1 ball appears within 60 frames.
            Assert.True(Player.RunUntil(() => Live().Any(b => b.id == 1), 60));

            var merged = Live().Single(b => b.id == 1);
            Assert.False(first.gameObject.activeSelf);
            Assert.False(second.gameObject.activeSelf);
            Assert.Equal(new Vector3(0.5f, -2, 0), merged.transform.position);
            // The score shows the merged level's size: 31.
            Assert.Equal("31", Singleton<MiniGameUI>.instance.score.text);
            // No rule merges a level-0 ball with a level-1 ball, so this returns false.
            Assert.False(core.TryMergeBalls(WaitForHangingBall(), merged));
        }

        [Fact]
        public void Reaping_pays_the_external_earn_times_the_config_earn_up_to_a_daily_cap_that_a_new_day_restores()
        {
            World.Start();
            var host = new Host { externalEarn = 5 };
            // Each reap is worth 5 × 2 = 10 against a daily cap of 25.
            StartMiniGame(host, maxEarn: 25, earn: 2);

            // Four reaps: 10 (total 10), 10 (20), 5 (capped at 25), then nothing. The fourth reap
            // still succeeds and frees its ball but pays no output, so only three payouts are
            // recorded.
            for (var i = 0; i < 4; i++)
            {
                var ball = WaitForHangingBall();
                Assert.True(ball.Reap());
                Assert.True(Player.RunUntil(() => !ball.gameObject.activeSelf, 30));
            }
            Assert.Equal(new[] { 10f, 10f, 5f }, host.paid);

            // Rewrites the stored reap date to yesterday, keyed by the config id. The next reap
            // sees a new day and pays a full 10 again.
            PlayerPrefs.SetString("_MiniGameDate_" + ConfigId, DateTime.Now.Date.AddDays(-1).ToString());
            Assert.True(WaitForHangingBall().Reap());
            Assert.Equal(new[] { 10f, 10f, 5f, 10f }, host.paid);
        }

        [Fact]
        public void A_ball_not_marked_for_reaping_stays_and_pays_nothing()
        {
            World.Start();
            var host = new Host();
            StartMiniGame(host, reapable: false);

            var ball = WaitForHangingBall();
            // Reap refuses a ball built with reap false. The ball keeps hanging and nothing is
            // paid.
            Assert.False(ball.Reap());
            Player.RunFrames(30);
            Assert.True(ball.IsDraggable);
            Assert.Empty(host.paid);
        }

        [Fact]
        public void An_idle_ball_merges_by_magnet_only_with_a_ball_of_its_level_within_its_magnet_distance()
        {
            World.Start();
            var core = StartMiniGame(new Host());
            // A zero merge speed makes the magnet merge finish in the two frames run below.
            core.mergeSpeed = 0;
            var first = WaitForHangingBall();
            Tap();
            var second = WaitForHangingBall(first);
            // Both magnet distances are 1. At x = -2 and x = 2 the balls are 4 apart, so 10 idle
            // frames must not merge them.
            first.magnetDist = second.magnetDist = 1;
            first.transform.position = new Vector3(-2, -3, 0);
            second.transform.position = new Vector3(2, -3, 0);
            first.SetIdle();
            second.SetIdle();
            Player.RunFrames(10);
            Assert.True(first.gameObject.activeSelf && second.gameObject.activeSelf);
            Assert.DoesNotContain(Live(), b => b.id == 1);

            var exceptions = new List<string>();
            // Exceptions thrown in frame callbacks are logged by Unity rather than thrown to the
            // test, so they are collected from the log.
            void OnLog(string message, string stack, LogType type) { if (type == LogType.Exception) exceptions.Add(message); }
            Application.logMessageReceived += OnLog;
            try
            {
                // Now 0.8 apart, within the magnet distance of 1.
                second.transform.position = new Vector3(-1.2f, -3, 0);
                Player.RunFrames(2);
            }
            finally { Application.logMessageReceived -= OnLog; }
            Assert.Empty(exceptions);
            // Both balls are at y = -3, and the merged ball appears at the first ball's position.
            Assert.Equal(new Vector3(-2, -3, 0), Live().Single(b => b.id == 1).transform.position);
            Assert.False(first.gameObject.activeSelf || second.gameObject.activeSelf);
        }

        [Fact]
        public void Dragging_the_hanging_ball_moves_it_and_letting_go_drops_it_where_it_was_dragged()
        {
            World.Start();
            StartMiniGame(new Host());
            var ball = WaitForHangingBall();
            var input = Singleton<MiniGameInputController>.instance;
            // A 50-pixel rightward delta, starting from the spawn point at x = 0.
            var pointer = new PointerEventData(EventSystem.current) { delta = new Vector2(50, 0) };
            input.OnPointerDown(pointer);
            input.OnBeginDrag(pointer);
            input.OnDrag(pointer);
            Player.RunFrames(1);
            var x = ball.transform.position.x;
            // The drag moved the hanging ball right of the spawn point.
            Assert.True(x > 0);

            // The release: up, then the click that Unity sends after a drag on the same object, then the end of the drag.
            input.OnPointerUp(pointer);
            input.OnPointerClick(pointer);
            input.OnEndDrag(pointer);
            Player.RunFrames(1);
            Assert.False(ball.IsDraggable);
            // Releasing does not reset the ball to the spawn point's x.
            Assert.Equal(x, ball.transform.position.x);
        }
    }
}
