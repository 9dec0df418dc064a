using System.Collections.Generic;
using Survival.Controllers;
using Survival.Drawers;
using Survival.Signals;
using Survival.Widgets;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Survival.Tests
{
    public class FishingBobberTests : GameTest
    {
        private readonly UIFishingBobber _bobber;
        private readonly List<bool> _clicks = new List<bool>();
        private readonly List<bool> _catches = new List<bool>();

        public FishingBobberTests()
        {
            _bobber = View<UIFishingBobber>();
        }

        private Transform Ring => Field<Image>(_bobber, "_uiSprite").transform;
        private Image Button => Field<Image>(_bobber, "_buttonSprite");

        private void Activate()
        {
            // Subscribe before activating so the first reports are recorded. _catches[^1] throws
            // if nothing was reported.
            _bobber.Listen(_clicks.Add, _catches.Add);
            _bobber.Activate();
        }

        [Fact]
        public void RingShrinksIntoTheTargetAndCatches()
        {
            var messages = new List<string>();
            Get<EventMessage>().Listen((message, type) => messages.Add(message));
            Activate();
            Assert.True(Button.gameObject.activeInHierarchy);
            // Activation puts the bobber at z = 500.
            Assert.Equal(500, _bobber.transform.position.z);

            _bobber.FirstFishingAnimate();
            View<FishingDrawer>().transform.position = new Vector3(1, 0, 5);
            // After 1.5 s the ring is between 0.7 and 0.8 and no catch has been reported. After
            // 3.3 s in total it reaches 0.5 and the catch fires.
            Frames(1.5f);
            Assert.Equal(100, _bobber.transform.position.x);
            Assert.InRange(Ring.localScale.x, 0.7f, 0.8f);
            Assert.Equal(Color.white, Button.color);
            Assert.False(_catches[^1]);

            Frames(1.8f);
            Assert.Equal(0.5f, Ring.localScale.x, 3);
            Assert.NotEqual(Color.white, Button.color);
            Assert.True(Field<Image>(_bobber, "_image").gameObject.activeSelf);
            Assert.True(_catches[^1]);
            Assert.Equal(new[] { "FishingSucces" }, messages);
            Assert.True(Field<PulsingIcon>(_bobber, "_pulsing").transform.localScale.x > 1);

            // Once the fish is caught, x stays at 100 even after the drawer moves and the player
            // turns around.
            View<Movement>().transform.forward = new Vector3(0, 0, -1);
            View<FishingDrawer>().transform.position = new Vector3(2, 0, 5);
            Frames(0.1f);
            Assert.Equal(100, _bobber.transform.position.x);
        }

        [Fact]
        public void EachRoundReachesACurveScaleAndWaitsBeforeTheNext()
        {
            Activate();
            _bobber.StartAnimate();
            var scale = Ring.localScale.x;
            var started = Time.time;
            float reached = 0, waited = 0;
            // First waits until the scale stops changing between two steps (the round reached its
            // curve), then until it changes again. If the ring never moves again, this loop does
            // not end.
            while (waited == 0)
            {
                Frames(0.01f);
                if (reached == 0 && Ring.localScale.x == scale) reached = Time.time;
                if (reached != 0 && Ring.localScale.x != scale) waited = Time.time - reached;
                scale = Ring.localScale.x;
            }
            // Shrinking takes 1 to 3.1 s, then the ring holds for about 2.5 s.
            Assert.InRange(reached - started, 1, 3.1f);
            Assert.InRange(waited, 2.45f, 2.6f);
        }

        [Fact]
        public void DeactivationEndsTheWaitingRound()
        {
            Activate();
            _bobber.StartAnimate();
            // 3.2 s lands inside the pause after the first round. Deactivating must reset the ring
            // to 1 and start no new round.
            Frames(3.2f);
            _bobber.Deactivate();
            Frames(3f);
            Assert.Equal(1, Ring.localScale.x);
        }

        [Theory]
        [InlineData(3.1f, true)]
        [InlineData(1f, false)]
        public void TapReportsTheRingAndResets(float seconds, bool inside)
        {
            Activate();
            _bobber.FirstFishingAnimate();
            Frames(seconds);
            Tap(_bobber, "_simpleButton");

            Assert.Equal(new[] { inside }, _clicks);
            Assert.False(_catches[^1]);
            Assert.False(_bobber.gameObject.activeSelf);
            Assert.Equal(Color.white, Button.color);
            Assert.Equal(1, Ring.localScale.x);
            // Nothing keeps running after the tap: the ring is still 1 a second later.
            Frames(1f);
            Assert.Equal(1, Ring.localScale.x);
        }
    }
}
