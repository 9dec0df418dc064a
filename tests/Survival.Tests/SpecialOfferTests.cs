/*
 * These tests cover the special offer window that opens shortly after launch. It must show its
 * money and item rows, and closing it fires UpdateInterfaceTree after a delay. A set of save, mode
 * and scene conditions must keep it closed. Its icon button appears only once the tutorial is done
 * and reopens the window. Buying grants money and items, disables ads and records the purchase
 * only when MarketProxy reports the payment as made. Relaunch edits the save file directly so that
 * a fresh Launch starts from a chosen state.
 */
using System;
using System.Linq;
using Acme.Cloud.DataService;
using Acme.Cloud.DataService.Interfaces;
using Containers.Controllers;
using DefaultNamespace;
using InteractableInterface.Signals;
using Other;
using Plugins.Extensions.Acme.Market.Controllers;
using Quests;
using Save;
using Survival.Islands.View;
using Survival.SpecialOfferModul;
using Survival.Views.UIView;
using Things.Models;
using UnityEngine.UI;
using Xunit;

namespace Survival.Tests
{
    public class SpecialOfferTests : GameTest
    {
        private UISpecialOffer Offer => Get<UISpecialOffer>();

        /// <summary>
        /// Save is called before Launch so the edits are written out before the relaunched game
        /// reads SavePath.
        /// </summary>
        private void Relaunch(Action<LocalDataService> save)
        {
            var data = new LocalDataService(SavePath);
            save(data);
            data.Save();
            Launch();
        }

        [Fact]
        public void OfferWindowShowsTheOfferAndCloses()
        {
            var updated = 0;
            Get<UpdateInterfaceTree>().Listen(() => updated++);
            // 2.6 s passes the offer's opening delay; StartTests shows it still closed at 2.4 s
            // and open at 2.6 s.
            Frames(2.6f);

            Assert.Equal("500", Text(Offer, "_moneyInOffer"));
            Assert.Equal(new[] { "AXE", "WOOD" }, Field<Text[]>(Offer, "_itemTexts").Take(2).Select(t => t.text));
            Assert.Equal(new[] { "1", "20" }, Field<Text[]>(Offer, "_amountTexts").Take(2).Select(t => t.text));
            // The third item slot's parent is inactive, so only the first two rows (AXE and WOOD)
            // are shown.
            Assert.False(Field<Image[]>(Offer, "_itemImages")[2].transform.parent.gameObject.activeSelf);

            Tap(Offer, "_closeButton");
            Assert.False(Offer.gameObject.activeSelf);
            Frames(0.9f);
            // Closing does not fire UpdateInterfaceTree at once: it must still be 0 at 0.9 s and 1
            // by 1.1 s after the tap.
            Assert.Equal(0, updated);
            Frames(0.2f);
            Assert.Equal(1, updated);
        }

        [Theory]
        [InlineData("again today")]
        [InlineData("ten days")]
        [InlineData("sandbox")]
        [InlineData("bought")]
        [InlineData("paused")]
        [InlineData("shading")]
        public void OfferWindowStaysClosed(string rule)
        {
            // Each case sets up one condition that must keep the offer closed through the same 2.6
            // s wait. "paused" and "shading" change the running game without a relaunch.
            switch (rule)
            {
                case "again today":
                    // The first launch shows the offer, and the relaunch on the same day must not
                    // show it again.
                    Frames(2.6f);
                    Launch();
                    break;
                case "ten days":
                    // Ten entries, days 1 to 10, all dated in the month after the current one;
                    // Month % 12 + 1 turns 12 into 1, so in December they fall in January.
                    var days = Enumerable.Range(1, 10).Select(day => new { Day = day, Month = DateTime.Now.Month % 12 + 1 });
                    Relaunch(data => data.SetObject("daily.specialoffer", new { Days = days.ToList() }));
                    break;
                case "sandbox":
                    SaveGameManager.SandboxEnabled = true;
                    Launch();
                    break;
                case "bought":
                    Relaunch(data => data.SetBool(SpecialOfferStarter.OFFER_PURCHASED, true));
                    break;
                case "paused":
                    Get<GameTimer>().IsPause = true;
                    break;
                case "shading":
                    Host.GameScene.Add<Shading>("Shading");
                    break;
            }
            Frames(2.6f);
            Assert.False(Offer.gameObject.activeSelf);
        }

        [Fact]
        public void IconOpensTheOfferOnceTheTutorialIsDone()
        {
            var icon = View<UISpecialOfferIcon>();
            Frames(2.6f);
            // Before the tutorial is done, the icon button stays hidden even after the offer's
            // delay.
            Assert.False(Shown(icon, "_button"));

            EventQuestStarter.TutorialDone = true;
            Launch();
            icon = View<UISpecialOfferIcon>();
            Frames(2.6f);
            // The automatically opened offer is closed first, so the later icon tap is what opens
            // it again.
            Tap(Offer, "_closeButton");
            Assert.True(Shown(icon, "_button"));
            Tap(icon, "_button");
            Assert.True(Offer.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void BuyingGivesTheRewardsOnlyWhenPaid(bool paid)
        {
            EventQuestStarter.TutorialDone = true;
            Launch();
            // With Paid false the buy tap must leave the offer open and grant nothing; with true
            // every reward and flag below must be set.
            Get<MarketProxy>().Paid = paid;
            Frames(2.6f);
            Tap(Offer, "_buyButton");

            var container = Get<StackContainer>();
            var items = Get<Items>();
            // In neither case may a Loading view remain after the tap.
            Assert.Null(View<Loading>());
            Assert.Equal(!paid, Offer.gameObject.activeSelf);
            Assert.Equal(paid, Get<UIPurchaseDonePopup>().gameObject.activeSelf);
            Assert.Equal(paid ? 500 : 0, Get<PlayerManager>().GetPlayerJson().Dublon);
            Assert.Equal(paid ? 1 : 0, container.Count(items.Get("Axe").Uid));
            Assert.Equal(paid ? 20 : 0, container.Count(items.Get("Wood").Uid));
            Assert.Equal(paid, Get<AdvertiseShow>().IsDisabled);
            Assert.Equal(paid, Get<IDataService>().Has(SpecialOfferStarter.OFFER_PURCHASED));
            // After a paid purchase the icon button is hidden, while an unpaid attempt leaves it
            // shown.
            Assert.Equal(!paid, Shown(View<UISpecialOfferIcon>(), "_button"));
        }
    }
}
