using Save;
using Save.Models;
using Survival.Controllers;
using Survival.Signals;
using Survival.Views.Panels;
using Survival.Views.UIView;
using UnityEngine.UI;
using Xunit;

namespace Survival.Tests
{
    public class ExpirienceTests : GameTest
    {
        private UIHudStatusBar Hud => Get<UIHudStatusBar>();
        private PlayerJson Player => Get<PlayerManager>().GetPlayerJson();
        private float Progress => Field<Image>(Hud, "_progress").fillAmount;

        [Fact]
        public void ExperienceFillsTheBarAndLevelsUp()
        {
            // The HUD shows the level one higher than the stored level, so stored level 0 reads
            // "1" and level 1 reads "2".
            Assert.Equal("1", Text(Hud, "_level"));
            Assert.Equal(0, Progress);
            Assert.Equal(0, Get<LevelUpManager>().Level);
            Assert.DoesNotContain(Log, l => l.StartsWith("[LevelUp]"));

            Get<AddExpirience>().Fire(5);
            Assert.Equal("+ 5", Text(Hud, "_expirience"));
            // 5 experience fills half the bar, so level 0 needs 10 to level up. The bar then
            // resets to 0.
            Assert.Equal(0.5f, Progress);

            Get<AddExpirience>().Fire(5);
            Assert.Equal(1, Player.Level);
            Assert.Equal(1, Get<LevelUpManager>().Level);
            Assert.Equal("2", Text(Hud, "_level"));
            Assert.Equal(0, Progress);
            Assert.Contains("[Analytics] player.level.up Level=2", Log);
        }

        [Theory]
        [InlineData(3, 39, 3)]
        [InlineData(3, 40, 4)]
        [InlineData(5, 60, 6)]
        [InlineData(8, 90, 9)]
        [InlineData(10, 500, 10)]
        public void LevelUpRules(int level, int expirience, int expected)
        {
            // The cases fit a threshold of 10 × (level + 1): level 3 needs 40, so 39 stays. Level
            // 10 keeps 10 even with 500.
            Player.Level = level;
            Get<AddExpirience>().Fire(expirience);
            Assert.Equal(expected, Player.Level);
            // The raft analytics line carries the displayed level (stored + 1), and is logged only
            // on reaching 4 or 6.
            Assert.Equal(expected == 4 || expected == 6, Log.Contains($"[AnalyticsRaft] level {expected + 1}"));
            Assert.Equal(expected == 9, Get<UISandboxWindow>().gameObject.activeSelf);
        }

        [Fact]
        public void SandboxModeIgnoresExperience()
        {
            // This static flag is reset in the GameTest constructor, so it does not carry over to
            // other tests.
            SaveGameManager.SandboxEnabled = true;
            Get<AddExpirience>().Fire(50);
            Assert.Equal(0, Player.Level);
            Assert.Equal(0, Player.CurrentExpirience);
            Assert.Equal(string.Empty, Text(Hud, "_expirience"));
        }
    }
}
