/*
 * Drives the recipe detail panel: for the recipe picked in the recipe list it decides whether the
 * player sees a lock, an unlock-for-gold offer, a study button, a study countdown with speed-up
 * options, or the craft button, and then runs the chosen action. Study progress lives in the
 * player save as two parallel lists, RecipeUids and RecipeTimers, where each timer is the tick at
 * which that recipe's study ends and long.MaxValue marks a recipe bought but not yet studied.
 * Listen must run first, because it loads the player save and wires the view callbacks and the
 * recipe selection signal; Step then polls the running study about once a second. Crafting goes
 * through an ingredient check signal, then either the building placement flow or adding the result
 * to the belt, and ends by removing ingredients and granting experience.
 */
using System;
using System.Linq;
using Acme.Analytics;
using Acme.Gui.Controllers;
using Acme.Gui.Enums;
using Acme.Gui.Interfaces;
using Acme.Gui.Models;
using Acme.Gui.Signals;
using Acme.Localization.Controllers;
using Acme.Utils;
using Adrvertise;
using Advertising.Enums;
using Construct;
using Construct.Controllers;
using Construct.Model;
using Construct.Replace.Controllers;
using Construct.Replace.Signals;
using Containers.Controllers;
using Containers.Models;
using DefaultNamespace;
using DefaultNamespace.ModernShop.ShopInCraft;
using Dublons.Signals;
using Obfuscator.Attributes;
using Plugins.Extensions.Acme.Analytic;
using Plugins.Extensions.Acme.Utils;
using Quests;
using Save;
using Save.Models;
using Spreadsheets.Stepables;
using Statistics.Signals;
using Survival.Controllers;
using Survival.GlobalMap.MapView.MapComplex;
using Survival.Interfaces;
using Survival.Models;
using Survival.Scales;
using Survival.Scales.DataBase;
using Survival.Scales.Interfaces;
using Survival.Signals;
using Survival.Views.Panels;
using Survival.Windows.Components;
using System.Collections.Generic;
using Things.Models;
using UnityEngine;
using Zenject;

namespace Survival.Windows.Panels
{
    /// <summary>
    /// Only one study runs at a time; the panel tracks the shown recipe and the studied recipe
    /// separately, since the player can browse other recipes during a countdown.
    /// </summary>
    public class CraftStudiedInfoManager : ICrafting
    {
        /// <summary>
        /// Open signals for the two windows this panel can switch to: an alert popup keyed by a
        /// text id, and the crafting window opened on a given recipe.
        /// </summary>
        public class Transitions
        {
            public readonly OpenSignal<AlertPopupManager, string> Alert;
            public readonly OpenSignal<CraftingStudiedManager, CraftingStudiedManager.CraftOpenValue> Crafting;

            public Transitions(WindowsController window)
            {
                Alert = window.Window<AlertPopupManager, string>();
                Crafting = window.Window<CraftingStudiedManager, CraftingStudiedManager.CraftOpenValue>();
            }
        }

        /// <summary>
        /// Remaining study time of the shown recipe as returned by GetStudyTimer: the recipe uid
        /// and whole seconds left.
        /// </summary>
        public class StudyTimers
        {
            public string Receipt;
            public int Time;

            public StudyTimers(string receipt, int time)
            {
                Receipt = receipt;
                Time = time;
            }
        }

        private readonly UICraftStudiedInfoPanel _view;

        private readonly StackContainer _container;
        private readonly AnalyticsRaft _analyticsRaft;
        private readonly AddExpirience _addExpirience;
        private readonly ShopInCraftManager _shopInCraftManager;

        private readonly RecipeSelect _select;
        private readonly LocalizationManager _localization;
        private readonly AddItemGroup _addItems;
        private readonly Transitions _transitions;
        private readonly Builder _builder;
        private readonly HudBeltManager _beltManager;
        private readonly PlayerManager _playerManager;
        private readonly DublonSignals _signals;
        private readonly AdvertiseShow _advertise;
        private readonly StatisticsInc _statisticsInc;
        private readonly Items _items;
        private readonly RecipeStudyInProgress _studyInProgress;
        private readonly CraftBuilding _craftBuilding;
        private readonly OnBackFull _onBackFull;
        private readonly FindConstructionPlace _findConstructionPlace;
        private readonly ReplaceSignals _replaceSignals;
        private readonly ItemsPurchase.Signals.TryRemoveItems _removeItems;
        private readonly MapPanelManager _mapWindowManager;
        private readonly HealthRegenerationSettings _healthRegenerationSettings;
        private readonly PlayerStatus _playerStatus;
        private readonly ICharacteristicManager _characteristicsManager;

        /// <summary>
        /// Recipe currently shown; null until SetRecipe first runs.
        /// </summary>
        private Recipe _recipe;
        /// <summary>
        /// Player save loaded in Listen; every timer read or write below goes through it.
        /// </summary>
        private PlayerJson _player;

        /// <summary>
        /// True while a study countdown is running; it feeds IsPaused and makes OnStudy refuse a
        /// second study.
        /// </summary>
        private bool _isStudyInProgress = false;

        /// <summary>
        /// Index of the shown recipe in _player.RecipeUids and RecipeTimers, or -1 when the player
        /// has never unlocked or studied it.
        /// </summary>
        private int _recipeIndex = 0;
        /// <summary>
        /// Index of the recipe being studied; reset to -1 whenever the study flag is cleared.
        /// </summary>
        private int _recipeIndexInProgress = 0;

        /// <summary>
        /// Time.time at which Step next updates the countdown.
        /// </summary>
        private float _nextTimeUpdate;
        /// <summary>
        /// Set when OnStudy was refused because another study is running; cleared by Unlisten.
        /// </summary>
        private bool _isPopup;

        public CraftStudiedInfoManager(UICraftStudiedInfoPanel view, RecipeSelect select,
            LocalizationManager localization, AddItemGroup addItems, Transitions transitions, Builder builder,
            HudBeltManager beltManager, PlayerManager playerManager, DublonSignals signals, AdvertiseShow advertise,
            StatisticsInc statisticsInc, Items items, RecipeStudyInProgress studyInProgress, StackContainer container,
            CraftBuilding craftBuilding, OnBackFull onBackFull,
            FindConstructionPlace findConstructionPlace, ReplaceSignals replaceSignals,
            ItemsPurchase.Signals.TryRemoveItems removeItems, AnalyticsRaft analyticsRaft,
            AddExpirience addExpirience, MapPanelManager mapWindowManager, HealthRegenerationSettings healthRegenerationSettings,
            ICharacteristicManager characteristicsManager, PlayerStatus playerStatus, ShopInCraftManager shopInCraftManager)
        {
            _view = view;

            _container = container;
            _analyticsRaft = analyticsRaft;
            _addExpirience = addExpirience;
            _shopInCraftManager = shopInCraftManager;

            _select = select;
            _localization = localization;
            _addItems = addItems;
            _transitions = transitions;
            _builder = builder;
            _beltManager = beltManager;
            _playerManager = playerManager;
            _signals = signals;
            _advertise = advertise;
            _statisticsInc = statisticsInc;
            _items = items;
            _studyInProgress = studyInProgress;
            _craftBuilding = craftBuilding;
            _onBackFull = onBackFull;
            _findConstructionPlace = findConstructionPlace;
            _replaceSignals = replaceSignals;
            _removeItems = removeItems;
            _mapWindowManager = mapWindowManager;
            _playerStatus = playerStatus;
            _characteristicsManager = characteristicsManager;
            _healthRegenerationSettings = healthRegenerationSettings;
        }

        public string Uid => "CraftStudiedInfo";

        public void Attach(Transform parent)
        {
            _view.Attach(parent);
        }

        public void Detach()
        {
            _view.Detach();
        }

        public void Listen()
        {
            _shopInCraftManager.CreateShop(_view.GetShopInCraft(EventQuestStarter.TutorialDone));
            _view.Listen(
                OnCraft,
                OnNotEnoughLevel,
                OnStudy,
                OnSpeedUpForGold,
                OnSpeedUpForVideo,
                OnStudyComplete,
                Refresh
            );

            _select
                .Listen(SetRecipe);

            // The save must be loaded before ResetRecipe, which scans its timers for a running
            // study.
            _player = _playerManager.GetPlayerJson();

            ResetRecipe();
            // The first countdown update comes one second after opening.
            _nextTimeUpdate = Time.time + 1;
        }

        public void Unlisten()
        {
            _view.Unlisten();

            _select
                .Unlisten(SetRecipe);

            _isPopup = false;
        }

        /// <summary>
        /// Reports paused whenever the panel is hidden in the hierarchy or no study is running.
        /// </summary>
        public bool IsPaused => !_view.gameObject.activeInHierarchy || !_isStudyInProgress;

        public void Step()
        {
            if (Time.time < _nextTimeUpdate) return;

            // Adding 1 to the previous target rather than to Time.time keeps updates on
            // whole-second steps; after a long frame, successive calls each catch up by one
            // second.
            _nextTimeUpdate += 1f;
            SetStudyInProgress();
        }

        /// <summary>
        /// Reads the timer of the recipe being studied, not the shown one, so expiry is detected
        /// while another recipe is shown; the view is only updated when both indexes match.
        /// Example: a timer 30 s ahead gives seconds 30 and a gold price of Cost.GetInt(30).
        /// </summary>
        private void SetStudyInProgress()
        {
            var timer = _player.RecipeTimers[_recipeIndexInProgress];
            // The timer is an absolute DateTime tick; subtracting now gives the remaining span,
            // which is zero or negative once it has passed.
            var time = new TimeSpan(timer - DateTime.Now.Ticks);

            if (time.TotalSeconds <= 0)
            {
                OnStudyComplete();
                return;
            }
            if (_recipeIndex != _recipeIndexInProgress) return;
            if (_recipe == null) return;

            // Label for the video speed-up button: "- " followed by the formatted SpeedUpTime.
            string speedUpSeconds = TimeUtil.GetHMSFromSecons(_recipe.SpeedUpTime);
            speedUpSeconds = $"- {speedUpSeconds}";

            var seconds = (int) time.TotalSeconds;

            _view.SetStudyInProgress(seconds, Cost.GetInt(seconds), speedUpSeconds);
        }

        /// <summary>
        /// Checks in order: sandbox or required-building lock, level lock, study state, and finally
        /// the craft button; each state that applies returns early.
        /// </summary>
        private void SetRecipe(Recipe recipe)
        {
            _recipe = recipe;
            // FindIndex gives -1 when the recipe is not in the player's list.
            _recipeIndex = _player.RecipeUids.FindIndex(r => r == _recipe.Uid);

            string name = _localization.Get(recipe.Uid, "Name");
            string description = _localization.Get(recipe.Uid, "Description");

            if (_view == null)
                return;

            _view.SetRecipe(name, description, recipe);

            // In sandbox only results that can be built in the main game are craftable, and the
            // building requirement is not checked.
            if (SaveGameManager.SandboxEnabled)
            {
                if (!Builder.IsBuildInMainGame(_recipe.Result.Thing.Uid))
                {
                    var lockText = _localization.Get("Lock.Sandbox.Building");
                    _view.SetCraft(_container, false);
                    _view.SetRequiredBuilding(lockText);
                    return;
                }
            }
            else
            {
                var requirement = recipe.Requirement;
                // An empty Requirement means no prerequisite building.
                if (requirement != string.Empty && !_builder.IsItemAlreadyBuilded(requirement))
                {
                    var required = _localization.Get("Recipe.Required") + " " +
                                   _localization.Get(requirement, "Name");
                    _view.SetCraft(_container, false);
                    _view.SetRequiredBuilding(required);
                    return;
                }
            }

            // Player.Level is compared plus one, as the displayed level: stored level 2 meets a
            // recipe of level 3 but not one of level 4.
            bool isEnoughLevel = _player.Level + 1 >= recipe.Level;
            bool isStudyInProgress;

            if (!isEnoughLevel)
            {
                // Below the required level, a recipe not yet in the list can only be bought for
                // UnlockCost through OnNotEnoughLevel.
                if (!_player.RecipeUids.Contains(recipe.Uid))
                {
                    var lockText = _localization.Get("RecipesStudied.Unlock.LevelRequired") + " " + recipe.Level;
                    _view.SetCraft(_container, false, IsTutorialFreeBuild(_recipe.Result.Thing.Uid));
                    _view.SetNotEnoughLevel(lockText, recipe.UnlockCost);
                    return;
                }

                // A real timer means a study was started: a future tick shows the countdown, a
                // past one falls through to the craft button; long.MaxValue means bought but not
                // studied, so the study button is shown.
                if (_player.RecipeTimers[_recipeIndex] != long.MaxValue)
                {
                    // True here means the study has already finished.
                    isStudyInProgress = _player.RecipeTimers[_recipeIndex] <= DateTime.Now.Ticks;

                    if (!isStudyInProgress)
                    {
                        SetStudyInProgress();
                        return;
                    }
                }
                else
                {
                    _view.SetStudy(recipe.Time);
                    // Recipes with zero study time are studied at once, without a button press.
                    if (recipe.Time == 0) OnStudy();
                    return;
                }
            }
            else if (_recipeIndex > -1)
            {
                // Level is enough and the recipe is known: the same finished-or-countdown split as
                // above.
                isStudyInProgress = _player.RecipeTimers[_recipeIndex] <= DateTime.Now.Ticks;

                if (!isStudyInProgress)
                {
                    SetStudyInProgress();
                    return;
                }
            }
            else
            {
                // In sandbox every unknown recipe is studied instantly; this writes 0 into the
                // recipe object itself, so it stays 0 on later selections.
                if (SaveGameManager.SandboxEnabled) recipe.Time = 0;
                _view.SetStudy(recipe.Time);
                if (recipe.Time == 0) OnStudy();
                return;
            }

            // Single items already built, stored or carried, and tools already owned, get the
            // craft button in its only-one state.
            var isOnlyOne = CheckForUniqueTools() || CheckForUniqueBuildedItem();
            _view.SetCraft(_container, isOnlyOne, IsTutorialFreeBuild(_recipe.Result.Thing.Uid));
        }

        /// <summary>
        /// The tutorial's station is free to craft until _builder.IsBuild(uid, 1) reports it;
        /// OnCraft and RemoveIngridients then skip ingredients.
        /// </summary>
        private bool IsTutorialFreeBuild(string uid)
        {
            return QuestManager.TutorialStation == uid && !_builder.IsBuild(uid, 1);
        }

        private void OnSpeedUpForVideo()
        {
            _advertise.ShowVideo(
                "Recipes.Study.SpeedUpForVideo",
                OnVideoShow,
                _recipe.Uid
            );
        }

        /// <summary>
        /// Only a successful video counts. Example: SpeedUpTime 600 moves the end tick back by 600
        /// * 10,000,000 ticks; if that passes now, the study flag is cleared here and Refresh shows
        /// the craft button.
        /// </summary>
        private void OnVideoShow(Result result)
        {
            if (result != Result.Success) return;
            // Guards the index against a timer list shorter than expected.
            if (_recipeIndex >= _player.RecipeTimers.Count) return;

            _player.RecipeTimers[_recipeIndex] -= _recipe.SpeedUpTime * TimeSpan.TicksPerSecond;
            if (_player.RecipeTimers[_recipeIndex] <= DateTime.Now.Ticks)
            {
                SetStudyInProgress(false);
            }

            SendRecipeCraftAnalytics();
            Refresh();
            _view.StartDisableTimer();
        }

        /// <summary>
        /// The gold price follows the whole seconds left at the moment of the press; UnlockRecipe
        /// is passed as the callback, and for a known recipe it sets the timer to now.
        /// </summary>
        private void OnSpeedUpForGold()
        {
            var timer = _player.RecipeTimers[_recipeIndex];
            var time = new TimeSpan(timer - DateTime.Now.Ticks);

            SendRecipeCraftAnalytics();
            _signals.DublonSubtract.Fire(Cost.GetInt((int) time.TotalSeconds), UnlockRecipe, null, "recipe_study_speedup");
        }

        /// <summary>
        /// In sandbox ingredients are neither checked nor removed; otherwise the ingredient list,
        /// emptied for a free tutorial build, goes to the TryRemoveItems signal with
        /// OnEnoughIngridients as its continuation.
        /// </summary>
        private void OnCraft()
        {
            if (SaveGameManager.SandboxEnabled)
            {
                OnEnoughIngridients();
                return;
            }

            // Ingredients with no Item are skipped here, as in Count and RemoveIngridients.
            var ingridients = _recipe.Ingredients.Where(x => x.Item != null).ToArray();
            var craftedUid = _recipe.Result.Thing.Uid;

            if (IsTutorialFreeBuild(craftedUid))
            {
                ingridients = new Ingredient[0];
            }

            var ingridientsData = new ItemsPurchase.ItemsPurchaseManager.IngredientData()
            {
                Ingredients = ingridients,
                OnEnough = OnEnoughIngridients,
                Placement = "buy.ingridients.craft"
            };

            _removeItems.Fire(ingridientsData);
            return;
        }

        /// <summary>
        /// Only non-single "Raft" recipes craft in bulk, as many as the full ingredient sets held;
        /// everything else crafts 1. Example: 7 Wood at 2 each and 5 Rope at 1 each give 3.
        /// </summary>
        private void OnEnoughIngridients()
        {
            var cell = new Cell();
            var amount = Count();
            if (_recipe.Result.Item.Single || amount == 0 || _recipe.Type != "Raft") amount = 1;
            if (SaveGameManager.SandboxEnabled) amount = 1000;

            cell.Put(_recipe.Result.Item, amount);

            // Buildings are not put in the inventory: the placement flow takes the cell and later
            // calls OnBuildSucces or OnBuildCancel.
            if (cell.Thing.Kind == Things.Enums.ThingClass.Build)
            {
                _onBackFull.Fire();
                _findConstructionPlace.Fire(cell.Thing.Uid.Uid);
                _craftBuilding.Fire(cell, OnBuildSucces, OnBuildCancel);
                _replaceSignals.CraftBuilding.Fire();
                return;
            }

            // Other items go to the belt container, and OnCraftSuccess runs when there is room.
            _addItems.Fire(new InventoryObserver.Data() {Cells = new Cell[] {cell}, ContainerId = "Belt", OnSpaceEnough = OnCraftSuccess});
        }

        /// <summary>
        /// Returns the smallest integer quotient of held count over required amount, stopping at
        /// the first zero; when no ingredient has an Item it stays int.MaxValue.
        /// </summary>
        private int Count()
        {
            int result = int.MaxValue;
            foreach (var ingridient in _recipe.Ingredients)
            {
                if (ingridient.Item == null)
                {
                    continue;
                }

                int count = _container.Count(ingridient.Thing) / ingridient.Amount;
                if (count == 0)
                {
                    result = count;
                    break;
                }

                if (count < result)
                {
                    result = count;
                }
            }

            return result;
        }

        /// <summary>
        /// Experience, analytics and statistics for a placed building; ingredients are removed
        /// here, only after placement succeeded.
        /// </summary>
        private void OnBuildSucces()
        {
            _addExpirience.Fire(_recipe.Exp);

            var id = _recipe.Result.Item.Uid.Uid;
            _analyticsRaft.OnCraftBuilding(id);

            RemoveIngridients();
            _statisticsInc.Fire("craft.item." + _recipe.Uid);

            // Outside sandbox, building a Radar shows the BuildRadar alert unless
            // _builder.IsBuild("Radar", 2) is true.
            if (!SaveGameManager.SandboxEnabled && _recipe.Uid == "Radar" && !_builder.IsBuild("Radar", 2))
            {
                _transitions.Alert
                    .Fire("BuildRadar");
            }
        }

        private void CheckStatusStorage(string uid)
        {
            var changesData = new ChangesData(EffectType.maxLimit, 20, 0, string.Empty); 
            
            if (uid.Equals("FoodStorage"))
            {
                _characteristicsManager.Change("Hunger", changesData);
            }
            else if (uid.Equals("WaterStorage"))
            {
                _characteristicsManager.Change("Thirst", changesData);
            }
            else if (uid.Equals("Canopy"))
            {
                _playerStatus.Health.Regenerate = _healthRegenerationSettings.GetAmountRegeneration(0);
            }
        }

        /// <summary>
        /// Cancelling placement reopens the crafting window on the same recipe.
        /// </summary>
        private void OnBuildCancel()
        {
            _transitions.Crafting
                .Fire(new CraftingStudiedManager.CraftOpenValue(_recipe.Uid));
        }

        /// <summary>
        /// SetRecipe re-evaluates the panel, so a tool or single item just crafted switches to its
        /// only-one state.
        /// </summary>
        private void OnCraftSuccess()
        {
            RemoveIngridients();

            _addExpirience.Fire(_recipe.Exp);

            _view.ShowHint(_recipe.Result.Amount, _recipe.Icon);
            _statisticsInc.Fire("craft.item." + _recipe.Uid);

            SetRecipe(_recipe);

            _beltManager.OnBelt(_recipe.Result.Item);
        }

        /// <summary>
        /// Each ingredient with an Item loses one Amount from the container; sandbox and the free
        /// tutorial build remove nothing.
        /// </summary>
        private void RemoveIngridients()
        {
            if (SaveGameManager.SandboxEnabled) return;

            var uid = _recipe.Result.Thing.Uid;
            if (QuestManager.TutorialStation == uid && !_builder.IsBuild(uid, 1))
            {
                return;
            }

            foreach (var ingridient in _recipe.Ingredients)
            {
                if (ingridient.Item == null)
                {
                    continue;
                }

                _container.Remove(ingridient.Thing, ingridient.Amount);
            }
        }

        /// <summary>
        /// Charges UnlockCost in gold, with UnlockRecipe as the callback.
        /// </summary>
        private void OnNotEnoughLevel()
        {
            SendRecipeCraftAnalytics();
            _signals
                .DublonSubtract.Fire(_recipe.UnlockCost, UnlockRecipe, placement: "recipe_buy");
        }

        /// <summary>
        /// A refused start shows the alert and sets _isPopup. Durations are seconds turned into
        /// ticks: Time 120 ends at now plus 1,200,000,000 ticks.
        /// </summary>
        private void OnStudy()
        {
            if (_isStudyInProgress)
            {
                _transitions.Alert.Fire("StudyInProgress");
                _isPopup = true;
                return;
            }

            if (_recipeIndex == -1)
            {
                // Uid and timer are appended together so both lists keep the same index for the
                // recipe.
                _player.RecipeUids.Add(_recipe.Uid);
                _player.RecipeTimers.Add(DateTime.Now.Ticks + _recipe.Time * TimeSpan.TicksPerSecond);
                _recipeIndexInProgress = _player.RecipeUids.Count - 1;
            }
            else
            {
                _player.RecipeTimers[_recipeIndex] = DateTime.Now.Ticks + _recipe.Time * TimeSpan.TicksPerSecond;
                _recipeIndexInProgress = _recipeIndex;
            }

            SetStudyInProgress(true);
            Refresh();
        }

        public StudyTimers GetStudyTimer()
        {
            // Returns null when the recipe is unknown, no timers exist, or less than one second
            // remains.
            if (_recipeIndex == -1) return null;
            if (_player == null || _player.RecipeTimers == null || _player.RecipeTimers.Count < 1) return null;

            var timer = _player.RecipeTimers[_recipeIndex];
            var time = new TimeSpan(timer - DateTime.Now.Ticks);
            var seconds = (int) time.TotalSeconds;

            if (seconds <= 0) return null;

            return new StudyTimers(_player.RecipeUids[_recipeIndex], seconds);
        }

        private void Refresh()
        {
            // Re-runs the whole state selection for the shown recipe.
            if (_recipe != null) SetRecipe(_recipe);
        }

        /// <summary>
        /// Sets the flag, broadcasts it through the RecipeStudyInProgress signal, and on false
        /// forgets the in-progress index.
        /// </summary>
        private void SetStudyInProgress(bool cond)
        {
            _isStudyInProgress = cond;
            _studyInProgress.Fire(cond);
            if (!cond) _recipeIndexInProgress = -1;
        }

        /// <summary>
        /// Reached from the view's callback and from the countdown when the timer expires.
        /// </summary>
        private void OnStudyComplete()
        {
            SendRecipeCraftAnalytics();
            SetStudyInProgress(false);
            Refresh();
        }

        private void SendRecipeCraftAnalytics()
        {
            if (_recipe != null) _analyticsRaft.OnStudyRecipe(_recipe.Uid);
        }

        /// <summary>
        /// Picks the first recipe whose timer is still in the future, skipping the long.MaxValue
        /// marker, and makes it both shown and in progress; otherwise clears the flag.
        /// </summary>
        private void CheckStudyInProgress()
        {
            for (int i = 0; i < _player.RecipeTimers.Count; i++)
            {
                if (_player.RecipeTimers[i] > DateTime.Now.Ticks && _player.RecipeTimers[i] != long.MaxValue)
                {
                    _recipeIndex = i;
                    _recipeIndexInProgress = i;
                    SetStudyInProgress(true);
                    return;
                }
            }

            SetStudyInProgress(false);
        }

        /// <summary>
        /// An unknown recipe is recorded as bought but not studied (long.MaxValue); a known one has
        /// its study finished now. The save is written before the panel is refreshed.
        /// </summary>
        private void UnlockRecipe()
        {
            if (_recipeIndex == -1)
            {
                _player.RecipeUids.Add(_recipe.Uid);
                _player.RecipeTimers.Add(Int64.MaxValue);
            }
            else
            {
                _player.RecipeTimers[_recipeIndex] = DateTime.Now.Ticks;
                SetStudyInProgress(false);
            }
            _playerManager.Save();
            SetRecipe(_recipe);
        }

        /// <summary>
        /// Restores a running study from the save; the panel opens on it only when _isPopup is also
        /// set, otherwise the view is reset.
        /// </summary>
        private void ResetRecipe()
        {
            CheckStudyInProgress();

            if (_isStudyInProgress && _isPopup)
            {
                var recipeUid = _player.RecipeUids[_recipeIndexInProgress];
                var recipe = _items.Recipes.First(r => r.Uid == recipeUid);
                SetRecipe(recipe);
                return;
            }

            _view.ResetRecipe();
        }

        /// <summary>
        /// True for a single-instance result already in a chest, already built, or in the
        /// container.
        /// </summary>
        private bool CheckForUniqueBuildedItem()
        {
            return _recipe.Result.Item.Single && (_builder.IsItemInChest(_recipe.Result.Thing.Uid) ||
                                                  _builder.IsItemAlreadyBuilded(_recipe.Result.Thing.Uid) ||
                                                  _container.Contains(_recipe.Result.Thing));
        }
        /// <summary>
        /// True for a tool already in the container or in a chest.
        /// </summary>
        private bool CheckForUniqueTools()
        {
            return _recipe.Result.Item.Kind == Things.Enums.ThingClass.Tools &&
                   (_container.Contains(_recipe.Result.Thing) || _builder.IsItemInChest(_recipe.Result.Thing.Uid));
        }

        public void FocusOnButton(bool focus)
        {
            _view.FocusOnButton(focus);
        }
    }
}
