/*
 * These tests fire quest starts through the QuestStepStart signal and check the yes/no popup that
 * the training quests raise. Quest18, Quest30 and Quest39 must open it and Quest19 must not. No
 * hides it, saves a stop flag, re-fires the quest at step 0 and keeps it closed for later training
 * quests, even after a relaunch. Yes hides it and writes nothing. A separate case checks that the
 * Show trigger is replayed when the animator's object is re-enabled after Quest1, but not after
 * Quest2.
 */
using System.Collections.Generic;
using Acme.Cloud.DataService.Interfaces;
using Quests.Signals;
using Survival.Views.UIView;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Survival.Tests
{
    public class QuestStartTests : GameTest
    {
        private UIYesNoPopup Popup => Get<UIYesNoPopup>();

        /// <summary>
        /// Step defaults to 1, which is why the first recorded start below reads "Quest30:1".
        /// </summary>
        private void Start(string quest, int step = 1) => Get<QuestStepStart>().Fire(quest, step);

        [Fact]
        public void NoStopsTheTrainingForGood()
        {
            var starts = new List<string>();
            // The listener is registered before Start, so it records both the test's own step-1
            // fire and any fire the popup makes in response.
            Get<QuestStepStart>().Listen((quest, step) => starts.Add(quest + ":" + step));
            Start("Quest30");
            Assert.True(Popup.gameObject.activeSelf);
            // The icon tint is only required to differ from white.
            Assert.NotEqual(Color.white, Field<Image>(Popup, "_icon").color);

            Tap(Popup, "_no");
            Assert.False(Popup.gameObject.activeSelf);
            Assert.True(Get<IDataService>().GetBool("save.stop.parameter"));
            // Order matters here: the test's step-1 fire comes first, then the No handler fires
            // step 0 for the same quest.
            Assert.Equal(new[] { "Quest30:1", "Quest30:0" }, starts);

            Start("Quest39");
            Assert.False(Popup.gameObject.activeSelf);
            // Quest18 is checked after Launch, so the refusal must still hold after a relaunch,
            // not only within the same run.
            Launch();
            Start("Quest18");
            Assert.False(Popup.gameObject.activeSelf);
        }

        [Theory]
        [InlineData("Quest18", true)]
        [InlineData("Quest30", true)]
        [InlineData("Quest39", true)]
        [InlineData("Quest19", false)]
        public void OnlyTheTrainingQuestsAsk(string quest, bool asks)
        {
            Start(quest);
            Assert.Equal(asks, Popup.gameObject.activeSelf);
        }

        [Fact]
        public void YesChangesNothing()
        {
            Start("Quest18");
            Tap(Popup, "_yes");
            Assert.False(Popup.gameObject.activeSelf);
            // Has is used instead of GetBool, so Yes must not write the key at all, not even as
            // false.
            Assert.False(Get<IDataService>().Has("save.stop.parameter"));
            Start("Quest39");
            Assert.True(Popup.gameObject.activeSelf);
        }

        [Fact]
        public void ListedQuestStartShowsTheAnimationAgainOnEnable()
        {
            var animator = View<Animator>();
            Frames(0.1f);
            Start("Quest1");
            Assert.Equal(new[] { "Show" }, animator.Triggers);
            animator.gameObject.SetActive(false);
            animator.gameObject.SetActive(true);
            // After one disable/enable cycle there are two triggers, so re-enabling replayed Show
            // once for Quest1.
            Assert.Equal(2, animator.Triggers.Count);

            Start("Quest2");
            animator.gameObject.SetActive(false);
            animator.gameObject.SetActive(true);
            // The count stays at 2, so starting Quest2 neither fires Show nor makes the next
            // re-enable replay it.
            Assert.Equal(2, animator.Triggers.Count);
        }
    }
}
