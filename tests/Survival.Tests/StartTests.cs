/*
 * These tests check the game's start and what a quit carries into the next launch. The special
 * offer must appear between 2.4 s and 2.6 s, priced at "$4.99". After buying it, gaining
 * experience and studying the Sail craft, a quit and relaunch must keep level 2, the purchase flag
 * and Sail's studied state.
 */
using Acme.Cloud.DataService.Interfaces;
using Plugins.Extensions.Acme.Market.Controllers;
using Survival.Signals;
using Survival.SpecialOfferModul;
using Survival.Views.Panels;
using Survival.Views.UIView;
using Survival.Windows;
using Survival.Windows.Panels;
using UnityEngine;
using Xunit;

namespace Survival.Tests
{
    public class StartTests : GameTest
    {
        [Fact]
        public void SceneStartsThroughInstallerAndOpensTheOfferAfterItsDelay()
        {
            var offer = Get<UISpecialOffer>();
            Frames(2.4f);
            Assert.False(offer.gameObject.activeSelf);
            Frames(0.2f);
            Assert.True(offer.gameObject.activeSelf);
            Assert.Equal("$4.99", Text(offer, "_realMoneyCost"));
        }

        [Fact]
        public void QuittingSavesWhatTheNextLaunchStartsFrom()
        {
            Get<MarketProxy>().Paid = true;
            Frames(2.6f);
            Tap(Get<UISpecialOffer>(), "_buyButton");
            // Ten experience points are expected to raise the status bar level to "2", which is
            // checked after the relaunch.
            Get<AddExpirience>().Fire(10);
            var sail = new CraftingStudiedManager.CraftOpenValue("Sail");
            Get<CraftStudiedInfoManager.Transitions>().Crafting.Fire(sail);
            Tap(Get<UICraftStudiedInfoPanel>(), "_study");

            // Quit comes before Launch; the test relies on quitting to persist the purchase,
            // experience and study progress.
            Application.Quit();
            Launch();
            Assert.Equal("2", Text(Get<UIHudStatusBar>(), "_level"));
            Assert.True(Get<IDataService>().Has(SpecialOfferStarter.OFFER_PURCHASED));
            Get<CraftStudiedInfoManager.Transitions>().Crafting.Fire(sail);
            // Firing Sail again after the relaunch must show the speed-up-with-gold button, so the
            // study begun before quitting was kept.
            Assert.True(Shown(Get<UICraftStudiedInfoPanel>(), "_speedUpGold"));
        }
    }
}
