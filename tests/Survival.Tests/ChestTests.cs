using System;
using System.Linq;
using Containers.Controllers;
using Containers.Models;
using Save;
using Survival.Controllers;
using Survival.Models;
using Survival.Signals;
using Survival.Views.UIPanels;
using Survival.Views.UIView;
using Survival.Windows;
using Survival.Windows.Panels;
using Things.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Survival.Tests
{
    public class ChestTests : GameTest
    {
        private IStorage _chest;
        private UIChestPanelExtendable Panel => Get<UIChestPanelExtendable>();
        private UINotEnoughSpacePopup Popup => Get<UINotEnoughSpacePopup>();
        private IStorage Backpack => Get<IStorage>("backpack");

        private void Open(int size, int dublons = 0)
        {
            Get<PlayerManager>().GetPlayerJson().Dublon = dublons;
            _chest = Get<ContainersFactory>().Create("chest", size);
            Get<StationManager>().Current = new StationInstance { Uid = "chest", StorageInput = _chest };
            var chest = Get<ChestManagerExtendable>();
            chest.Attach(new GameObject("Backpack").transform);
            chest.Listen();
        }

        private void Fill(IStorage storage, string uid, params int[] quantities)
        {
            for (int i = 0; i < quantities.Length; i++) storage.Cells[i].Set(Get<Items>().Get(uid), quantities[i], 0);
        }

        private int Count(IStorage storage, string uid) => storage.Cells.Where(c => c.Thing?.Uid.Uid == uid).Sum(c => c.Quantity);

        [Fact]
        public void TakeAllStacksIntoTheInventoryAndPutAllMovesBack()
        {
            Open(6);
            Fill(Backpack, "Wood", 10);
            Fill(_chest, "Wood", 15);
            _chest.Cells[1].Set(Get<Items>().Get("Rope"), 5, 0);
            Get<SelectionManager>().Refresh();
            Assert.True(Shown(Panel, "_get"));
            Assert.True(Shown(Panel, "_put"));

            Tap(Panel, "_get");
            Assert.Equal(new[] { 20, 5, 5 }, Backpack.Cells.Take(3).Select(c => c.Quantity));
            Assert.All(_chest.Cells, c => Assert.Null(c.Thing));
            Assert.False(Shown(Panel, "_get"));
            Assert.True(Shown(Panel, "_put"));

            Tap(Panel, "_put");
            Assert.Equal(25, Count(_chest, "Wood"));
            Assert.Equal(5, Count(_chest, "Rope"));

            var cells = Field<Survival.Widgets.UI.Button.UISimpleButton[]>(Panel, "_cells");
            Tap(cells[0]);
            Assert.Equal(20, Count(Get<IStorage>("belt"), "Wood"));

            var dragged = _chest.Cells[1].Thing;
            cells[1].GetComponent<IBeginDragHandler>().OnBeginDrag(new PointerEventData());
            Drop(cells[0]);
            Assert.Equal(dragged, _chest.Cells[0].Thing);
            Assert.Null(_chest.Cells[1].Thing);
        }

        [Fact]
        public void NoRoomOpensTheBackpackExtensionAndTakesAllAfterIt()
        {
            Open(6, 100);
            Fill(Backpack, "Rope", Enumerable.Repeat(20, 9).ToArray());
            Fill(_chest, "Wood", 20, 20);
            Tap(Panel, "_get");
            Assert.True(Popup.gameObject.activeSelf);
            Assert.Equal("Extend your backpack by 5 cells.", Text(Popup, "_description"));
            Assert.Equal("30", Text(Popup, "_price"));

            Tap(Popup, "_extend");
            Assert.False(Popup.gameObject.activeSelf);
            Assert.Equal(15, Backpack.Cells.Length);
            Assert.Equal(40, Count(Backpack, "Wood"));
            Assert.Equal(70, Get<PlayerManager>().GetPlayerJson().Dublon);
        }
    
        [Theory]
        [InlineData(6, 50, "_buy", 9, 30)]
        [InlineData(6, 10, "_buy", 6, 10)]
        [InlineData(9, 0, "_yes", 12, 0)]
        [InlineData(9, 20, "_no", 12, 5)]
        public void ExtendingTheChest(int size, int dublons, string button, int grown, int left)
        {
            Open(size, dublons);
            if (button == "_buy")
            {
                Assert.Equal("20", Text(Panel, "_price"));
                Tap(Panel, "_buy");
                if (grown > size) Tap(Get<UIExtendStoragePopup>(), "_yes");
            }
            else
            {
                Assert.False(Shown(Panel, "_buy"));
                Tap(Panel, "_buyVideo");
                Tap(Get<UIVideoOrDublonsPopup>(), button);
            }
            Assert.Equal(grown, _chest.Cells.Length);
            Assert.Equal(left, Get<PlayerManager>().GetPlayerJson().Dublon);
            Assert.False(Get<UIExtendStoragePopup>().gameObject.activeSelf || Get<UIVideoOrDublonsPopup>().gameObject.activeSelf);
        }

        [Fact]
        public void DublonExtensionOffersTheNextStep()
        {
            Open(6, 50);
            Tap(Panel, "_buy");
            Tap(Get<UIExtendStoragePopup>(), "_yes");
            Assert.Equal("15", Text(Panel, "_price"));
            Tap(Panel, "_buyVideo");
            Tap(Get<UIVideoOrDublonsPopup>(), "_no");
            Assert.Equal(12, _chest.Cells.Length);
            Assert.Equal(15, Get<PlayerManager>().GetPlayerJson().Dublon);
        }

        [Fact]
        public void LargestChestHidesTheExtension()
        {
            Open(12);
            Assert.False(Shown(Panel, "_buy") || Shown(Panel, "_buyVideo"));
        }

        [Theory]
        [InlineData("_close", 10)]
        [InlineData("_video", 15)]
        [InlineData("_extend", 15)]
        [InlineData("_videoOrDublons", 20, "_no")]
        [InlineData("_videoOrDublons", 20, "_yes")]
        public void BackpackExtensionPopup(string button, int size, string choice = null)
        {
            var calls = "";
            var grown = 0;
            if (button == "_extend") Context = Host.GameScene.Load(SavePath, 0);
            if (button == "_videoOrDublons") ((Storage)Backpack).Resize(15);
            Get<InventoryNext>().Listen(() => grown++);
            Get<PlayerManager>().GetPlayerJson().Dublon = 100;
            Get<ExpirienceManager.Transitions>().Sandbox.Fire();
            Get<ChestManagerExtendable.Transitions>().NotEnoughSpace.Fire(new Action[] { () => calls += "extend ", () => calls += "close " });

            Tap(Popup, button);
            if (button == "_video") Tap(Get<UIYesNoPopup>(), "_yes");
            if (choice != null) Tap(Get<UIVideoOrDublonsPopup>(), choice);
            Assert.Equal(size, Backpack.Cells.Length);
            Assert.Equal(size == 10 ? "close " : "extend ", calls);
            Assert.Equal(button == "_extend" ? 1 : 0, grown);
            Assert.Equal(button == "_extend" ? 70 : choice == "_no" ? 60 : 100, Get<PlayerManager>().GetPlayerJson().Dublon);
            Assert.False(Popup.gameObject.activeSelf || Get<UIVideoOrDublonsPopup>().gameObject.activeSelf);
            Assert.True(Get<UISandboxWindow>().gameObject.activeSelf);
        }

        [Fact]
        public void LargestBackpackShowsTheFullText()
        {
            ((Storage)Backpack).Resize(20);
            Get<ChestManagerExtendable.Transitions>().NotEnoughSpace.Fire(new Action[] { () => { } });
            Assert.Equal("Your backpack is at its largest.", Text(Popup, "_description"));
            Assert.True(Shown(Popup, "_ok"));
            Assert.False(Shown(Popup, "_extend") || Shown(Popup, "_videoOrDublons"));
        }
    }
}
