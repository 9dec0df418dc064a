using System;
using System.Linq;
using System.Threading;
using Acme.Cloud.DataService.Interfaces;
using Containers.Controllers;
using Containers.Models;
using Save;
using Save.Models;
using Survival.Signals;
using Survival.Views.Panels;
using Survival.Views.UIView;
using Survival.Windows;
using Survival.Windows.Panels;
using Things.Models;
using UnityEngine;
using Xunit;

namespace Survival.Tests
{
    public class CraftingTests : GameTest
    {
        private UICraftStudiedInfoPanel Panel => Get<UICraftStudiedInfoPanel>();
        private PlayerJson Player => Get<PlayerManager>().GetPlayerJson();

        private void Have(string uid, int amount) => Get<IStorage>("backpack").Cells.First(c => c.Thing == null).Set(Get<Items>().Get(uid), amount, 0);

        private int Count(string uid) => Get<StackContainer>().Count(Get<Items>().Get(uid).Uid);

        private void Open(string uid) => Get<CraftStudiedInfoManager.Transitions>().Crafting.Fire(new CraftingStudiedManager.CraftOpenValue(uid));

        private void Select(string uid) => Get<RecipeSelect>().Fire(Get<Items>().Recipes.First(r => r.Uid == uid));

        [Fact]
        public void CraftingPutsTheResultOnTheBelt()
        {
            Have("Wood", 5);
            Open("Rope");
            Assert.True(Shown(Panel, "_craft"));
            Assert.Equal("Wood 5/2", Text(Panel, "_state"));

            Tap(Panel, "_craft");
            Assert.Equal("Rope", Get<IStorage>("belt").Cells[0].Thing.Uid.Uid);
            Assert.Equal(3, Count("Wood"));
            Assert.Equal(5, Player.CurrentExpirience);
            Assert.Equal("+1", Text(Panel, "_hint"));
            Assert.Equal(1, Get<IDataService>().GetInt("craft.item.Rope"));
            Assert.Equal(0, Get<HudBeltManager>().Selected);
        }

        [Theory]
        [InlineData("Raft", 5, 3, 2)]
        [InlineData("Raft", 1, 3, 0)]
        [InlineData("Rope", 1, 0, 0)]
        public void CraftingTakesWhatTheIngredientsAllow(string recipe, int wood, int rope, int crafted)
        {
            Have("Wood", wood);
            if (rope > 0) Have("Rope", rope);
            Open(recipe);
            Assert.Equal(crafted > 0, Shown(Panel, "_craft"));
            Tap(Panel, "_craft");
            Assert.Equal(crafted, Count(recipe) - (recipe == "Rope" ? rope : 0));
            Assert.Equal(crafted > 0 ? wood - 2 : wood, Count("Wood"));
        }

        [Theory]
        [InlineData(1, false)]
        [InlineData(2, true)]
        public void AGroupGoesInOnlyWhenAllOfItFits(int free, bool added)
        {
            foreach (var cell in Get<IStorage>("belt").Cells.Concat(Get<IStorage>("backpack").Cells).Skip(free))
            {
                cell.Set(Get<Items>().Get("Axe"), 1, 0);
            }
            var group = new[] { new Cell { Thing = Get<Items>().Get("Wood"), Quantity = 20 }, new Cell { Thing = Get<Items>().Get("Rope"), Quantity = 20 } };
            var done = false;
            Get<AddItemGroup>().Fire(new InventoryObserver.Data { Cells = group, OnSpaceEnough = () => done = true });
            Assert.Equal(added, done);
            Assert.Equal(added ? 40 : 0, Count("Wood") + Count("Rope"));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void BuildingGoesThroughPlacement(bool placed)
        {
            Have("Wood", 4);
            Get<CraftBuilding>().Listen((cell, onSuccess, onCancel) =>
            {
                Assert.Equal("Canopy", cell.Thing.Uid.Uid);
                Assert.False(Get<UICraftingStudied>().gameObject.activeSelf);
                (placed ? onSuccess : onCancel)();
            });
            Open("Canopy");
            Tap(Panel, "_craft");
            Assert.Equal(placed ? 0 : 4, Count("Wood"));
            Assert.Equal(placed ? 1 : 0, Player.Level);
            Assert.Equal(placed, Get<IDataService>().Has("craft.item.Canopy"));
            Assert.Equal(!placed, Get<UICraftingStudied>().gameObject.activeSelf);
            Assert.Equal("Canopy", Text(Panel, "_name"));
        }

        [Fact]
        public void RequiredBuildingLocksTheRecipe()
        {
            Have("Wood", 3);
            Have("Rope", 1);
            Open("Axe");
            Assert.Equal("Requires Workbench", Text(Panel, "_state"));
            Assert.False(Shown(Panel, "_craft"));
            new GameObject("Workbench");
            Select("Axe");
            Assert.True(Shown(Panel, "_craft"));
        }

        [Theory]
        [InlineData(50, 10, true)]
        [InlineData(30, 30, false)]
        public void LevelLockUnlocksForDublons(int dublons, int left, bool known)
        {
            Player.Dublon = dublons;
            Open("ChristmasTree");
            Assert.Equal("Unlocks at level 3", Text(Panel, "_state"));
            Assert.Equal("40", Text(Panel, "_price"));
            Tap(Panel, "_unlock");
            Assert.Equal(left, Player.Dublon);
            Assert.Equal(known, Player.RecipeUids.Contains("ChristmasTree"));
            Assert.Equal(known, Get<IDataService>().GetObject<PlayerJson>("player")?.RecipeUids.Contains("ChristmasTree") ?? false);
            Assert.Equal(!known, Shown(Panel, "_unlock"));
        }

        [Fact]
        public void StudyCountsDownAndEnds()
        {
            Have("Rope", 2);
            Open("Sail");
            Assert.Equal("00:02:00", Text(Panel, "_state"));
            Tap(Panel, "_study");
            Assert.True(Player.RecipeTimers.Last() > DateTime.Now.Ticks);
            Frames(1.1f);
            Assert.StartsWith("00:01:5", Text(Panel, "_state"));
            Assert.Equal("2", Text(Panel, "_price"));
            Assert.Equal("- 00:01:00", Text(Panel, "_speedUp"));

            Select("Rope");
            Assert.True(Get<UIAlertPopup>().gameObject.activeSelf);

            Select("Sail");
            Player.RecipeTimers[Player.RecipeUids.IndexOf("Sail")] = DateTime.Now.Ticks + TimeSpan.TicksPerSecond * 3 / 2;
            for (int i = 0; i < 3; i++)
            {
                Thread.Sleep(700);
                Frames(1f);
            }
            Assert.True(Shown(Panel, "_craft"));
        }

        [Theory]
        [InlineData("_speedUpGold", 8, false)]
        [InlineData("_speedUpVideo", 10, true)]
        public void StudySpeedsUp(string button, int dublons, bool studying)
        {
            Player.Dublon = 10;
            Open("Sail");
            Tap(Panel, "_study");
            Tap(Panel, button);
            Assert.Equal(dublons, Player.Dublon);
            Assert.Equal(studying, Shown(Panel, "_speedUpGold"));
            if (studying) Assert.StartsWith("00:00:5", Text(Panel, "_state"));
            Assert.False(Shown(Panel, "_speedUpVideo"));
        }
    }
}
