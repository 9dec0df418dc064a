/*
 * Drives the Christmas tree station panel: the player fills the station's input cells with the
 * ingredients of its first recipe, collects random gifts and dublons, and moves them into the
 * shared container. Attach must run before Listen because it captures the current station instance
 * and looks up its tree view, and every later step reads both. Listen installs put and click
 * filters on the selection manager so that only matching items that fit enter the input storage.
 * It then opens either the gift window or the craft window, depending on whether output cell 0
 * holds a gift. Refresh recomputes whether collecting is allowed and which tree decorations show,
 * while the per-cell state lives in the instance's Data entries Cell0 and Cell1, set by rewarded
 * videos.
 */
using Acme.Analytics;
using Acme.Gui.Controllers;
using Acme.Gui.Interfaces;
using Acme.Gui.Signals;
using Acme.Localization.Controllers;
using Advertising.Enums;
using UnityEngine;
using Containers;
using Containers.Controllers;
using Containers.Models;
using Construct.Controllers;
using DefaultNamespace;
using Save;
using Survival.Controllers;
using Survival.Models;
using Survival.Signals;
using Survival.Views.Panels;
using Survival.Widgets;
using System;
using System.Collections.Generic;
using System.Linq;
using Things.Models;
using Zenject;

namespace Survival.Windows.Panels
{
    public class ChristmasManager : IBackpack, IPanel
    {
        public string Uid => "Christmas";

        public ChristmasManager(
            UIChristmasPanel view,
            SelectionManager selection,
            AdvertiseShow advertise,
            StationManager stations,
            StackContainer container,
            LocalizationManager localization,
            UIDragItem dragItem,
            AnalyticsManager analytics,
            Builder builder,
            BackpackClose backpackClose,
            ScreenStateChange stateChange,
            Transitions transitions,
            ChristmasGifts gifts,
            SaveGameManager save)
        {
            _view = view;
            _selection = selection;
            _advertise = advertise;
            _stations = stations;
            _container = container;
            _localization = localization;
            _dragItem = dragItem;
            _analytics = analytics;
            _builder = builder;
            _backpackClose = backpackClose;
            _stateChange = stateChange;
            _transitions = transitions;
            _gifts = gifts;
            _save = save;

        }

        private readonly UIChristmasPanel _view;
        private readonly SelectionManager _selection;
        private readonly AdvertiseShow _advertise;
        private readonly StationManager _stations;
        private readonly StackContainer _container;
        private readonly LocalizationManager _localization;
        private readonly UIDragItem _dragItem;
        private readonly AnalyticsManager _analytics;
        private readonly Builder _builder;
        private readonly BackpackClose _backpackClose;
        private readonly ScreenStateChange _stateChange;
        private readonly Transitions _transitions;
        private readonly ChristmasGifts _gifts;
        private readonly SaveGameManager _save;

        /// <summary>
        /// Index of the cell whose video was requested, read back when the video result arrives.
        /// </summary>
        private int _clicked;
        private StationInstance _instance;
        private ChristmasTreeView _tree;
        /// <summary>
        /// Set by Refresh; OnCollect does nothing unless every ingredient amount is present.
        /// </summary>
        private bool _isButtonActive;

        public void Attach(Transform parent)
        {
            _view.Attach(parent);
            _instance = _stations.Current;
            // The builder is searched with the instance uid minus its first character, and the
            // object found must carry a ChristmasTreeView.
            _tree = FindTree();
        }

        public void Detach()
        {
            _view.Detach();
        }

        public void Listen()
        {
            _selection.PutFilter(PutFilter);
            _selection.Filter(FilterClick);
            _selection.Listen(Refresh);
            _selection.Register(_instance.StorageInput);
            string title = _localization.Get("Station." + Uid, _instance.Name);
            _view.Listen(title, OnCollect, OnTakeGiftAndClose, OnOpenCell, _dragItem, _instance.StorageOutput);
            _view.ContainerListen(OnClick, OnDrag, _instance.StorageInput);
            _selection.Refresh();
            // The station always crafts its first recipe, and the filters and Refresh index its
            // Consume array by input cell position.
            _instance.Manufacture.Recipe = _instance.Recipes[0];
            // A gift still sitting in output cell 0 means a collection was not fully taken, so the
            // panel reopens on the gift window.
            if (_instance.StorageOutput.Cells[0].Thing != null)
            {
                _view.OpenTakeGiftsWindow(_instance.StorageOutput.Cells, (int)_instance.Data.First(x => x.Key == "Dublons").Value);
            }
            else
            {
                _view.OpenCraftWindow(_instance.Manufacture.Recipe);
            }
            // Cells whose Data flag is 1 were already opened by a video, and the view is told to
            // deactivate them again.
            for (int i = 0; i < 2; i++)
            {
                var cell = _instance.Data.FirstOrDefault(f => f.Key == "Cell" + i);
                if (cell != null && cell.Value == 1)
                    _view.Deactivate(i, true);
            }
            Refresh();
        }

        public void Unlisten()
        {
            _selection.PutUnfilter(PutFilter);
            _selection.Unfilter(FilterClick);
            _selection.Unlisten(Refresh);
            _selection.Unregister(_instance.StorageInput);
            _view.ContainerUnlisten(_instance.StorageInput);
            _view.Unlisten();
        }

        private void OnOpenCell(int index)
        {
            _clicked = index;
            // The cell index is stored because the video result callback only receives the
            // outcome.
            _advertise.ShowVideo("christmas", OnCompleteVideoCell, null);
        }

        private void OnCompleteVideoCell(Result advertiseResult)
        {
            if (advertiseResult != Result.Success) return;

            string id = "Cell" + _clicked;
            // The entry named Cell plus the index must already exist in Data, otherwise First
            // throws.
            _instance.Data.First(x => x.Key == id).Value = 1;
            _view.Deactivate(_clicked, false);

            Dictionary<string, object> param =
                new Dictionary<string, object>
                {
                    {"containerindex", _clicked.ToString()}
                };
            _analytics.Event("station.container.open", param);
        }

        public ChristmasTreeView FindTree()
        {
            return _builder.Find(_instance.Uid.Remove(0, 1)).GetComponent<ChristmasTreeView>();
        }

        /// <summary>
        /// Decides whether a put into the station's input storage may go ahead; puts into other
        /// storages, or of an empty cell, are always allowed, and with no recipe the put is
        /// refused.
        /// </summary>
        private bool PutFilter(Cell cell, int index, CellContainer storage)
        {
            if (storage.Storage.Uid == _instance.StorageInput.Uid && cell != null && cell.Thing != null)
            {
                if (_instance.Manufacture.Recipe == null)
                {
                    return false;
                }
                else
                {
                    Cell selectedCell = storage.Storage.Selected;
                    // The storage's selected cell must hold the same thing, and the sum must fit:
                    // with StackSize 10, the cell's 4 plus the selected 7 makes 11 and is refused.
                    if (selectedCell == null || selectedCell.Thing == null || selectedCell.Thing.Uid.Uid != cell.Thing.Uid.Uid)
                    {
                        return false;
                    }

                    if (cell.Thing != null)
                    {
                        if ((cell.Quantity + selectedCell.Quantity) > selectedCell.Thing.StackSize)
                        {
                            return false;
                        }
                    }
                    else { return true; }
                }
            }
            return true;
        }

        /// <summary>
        /// Click filter for the input storage: the clicked thing must equal the recipe ingredient
        /// at the same index, and if that input cell already holds something the sum must fit the
        /// stack size; index must lie within the recipe's Consume array.
        /// </summary>
        private bool FilterClick(Cell cell, int index, CellContainer storage)
        {
            if (storage.Storage.Uid == _instance.StorageInput.Uid && cell != null && cell.Thing != null)
            {
                Ingredient ingredient = _instance.Manufacture.Recipe.Consume[index];
                Cell storageCell = storage.Storage.Cells[index];
                if (ingredient.Thing.Uid != cell.Thing.Uid.Uid)
                {
                    return false;
                }
                else
                {
                    if (storageCell.Thing != null)
                    {
                        if ((storageCell.Quantity + cell.Quantity) > cell.Thing.StackSize)
                        {
                            return false;
                        }
                    }
                    else { return true; }
                }
            }
            return true;
        }

        /// <summary>
        /// Uses _isButtonActive from the last Refresh as the gate, and gifts are generated before
        /// the ingredients are removed.
        /// </summary>
        public void OnCollect()
        {
            if (_isButtonActive)
            {
                GenerateGifts();
                for (int i = 0; i < _instance.Recipes[0].Consume.Length; i++)
                {
                    // Input cell i is charged the amount of ingredient i, which Refresh has
                    // checked is present.
                    _instance.StorageInput.Cells[i].Remove(_instance.Recipes[0].Consume[i].Amount);
                }
                _selection.Refresh();
                _view.OpenTakeGiftsWindow(_instance.StorageOutput.Cells, (int)_instance.Data.First(x => x.Key == "Dublons").Value);
            }
        }

        private void OnTakeGiftAndClose()
        {
            Cell thing = _instance.StorageOutput.Cells[0];
            // A gift that does not fit in the container stays in its output cell.
            if (_container.IsEnoughSpace(thing.Thing.Uid, thing.Quantity))
            {
                _container.Put(thing.Thing.Uid, thing.Quantity);
                thing.Reset();
            }
            thing = _instance.StorageOutput.Cells[1];
            // The second gift, and below it the dublons, are only granted when the view reports
            // the video button for cell 1, and for cell 0, as not enabled.
            if (!_view.IsVideoButtonEnable(1) && _container.IsEnoughSpace(thing.Thing.Uid, thing.Quantity))
            {
                _container.Put(thing.Thing.Uid, thing.Quantity);
                thing.Reset();
            }
            if (!_view.IsVideoButtonEnable(0))
            {
                // The dublon amount stored by GenerateGifts is added straight to the saved player.
                _save.GetPlayer().Dublon += (int)_instance.Data.First(x => x.Key == "Dublons").Value;
            }
            // Both cell flags are reset to 0, so a later Listen no longer deactivates those cells.
            for (int i = 0; i < 2; i++)
            {
                string id = "Cell" + i;
                _instance.Data.First(x => x.Key == id).Value = 0;
            }
            _selection.Refresh();
            _instance.StorageOutput.Fire();
            _view.OpenCraftWindow(_instance.Recipes[0]);
            // After the items are handed over, the backpack is closed, the screen state is reset
            // and this panel is closed.
            _backpackClose.Fire();
            _stateChange.Fire(ScreenState.None);
            _transitions.Back.Fire();
        }

        private void Refresh()
        {
            // Collecting is enabled only when every input cell holds at least its ingredient
            // amount: needing 3 with 2 present disables it.
            _isButtonActive = true;
            for (int i = 0; i < _instance.Recipes[0].Consume.Length; i++)
            {
                if (_instance.StorageInput.Cells[i].Quantity < _instance.Recipes[0].Consume[i].Amount)
                {
                    _isButtonActive = false;
                    break;
                }
            }
            RefreshToys();
            _view.SetActiveCollect(_isButtonActive);
            _view.Refresh(_instance.StorageInput);
            _view.Refresh(_instance.StorageOutput);
        }

        private void RefreshToys()
        {
            // Each tree decoration i is shown only while input cell i holds its full ingredient
            // amount.
            for (int i = 0; i < _instance.Recipes[0].Consume.Length; i++)
            {
                if (_instance.StorageInput.Cells[i].Quantity < _instance.Recipes[0].Consume[i].Amount)
                {
                    _tree.Hide(i);
                }
                else
                {
                    _tree.Show(i);
                }
            }
        }

        public void GenerateGifts()
        {
            // Random.Range with ints excludes its upper bound. Gifts are picked uniformly from a
            // list that must not be empty, and the same gift can be picked twice; the first gets 1
            // to 4 items, the second 10 to 19, and the dublon reward is 50 to 149.
            int id = UnityEngine.Random.Range(0, _gifts.List.Count);
            ThingType thing = _gifts.List[id];
            int quantity = UnityEngine.Random.Range(1, 5);
            Item item = _gifts.Get(thing);
            _instance.StorageOutput.Cells[0].Set(item, quantity, 0);
            id = UnityEngine.Random.Range(0, _gifts.List.Count);
            thing = _gifts.List[id];
            quantity = UnityEngine.Random.Range(10, 20);
            item = _gifts.Get(thing);
            _instance.StorageOutput.Cells[1].Set(item, quantity, 0);
            quantity = UnityEngine.Random.Range(50, 150);
            _instance.Data.First(x => x.Key == "Dublons").Value = quantity;
        }

        private void OnClick(int index, IStorage storage)
        {
            _selection.OnClick(index, storage);
        }

        private void OnDrag(int index, IStorage storage)
        {
            _selection.OnDrag(index, storage);
        }

        /// <summary>
        /// Holds only Back, which closes the panel after the gifts are taken.
        /// </summary>
        public class Transitions
        {
            [Inject]
            public Transitions(WindowsController window, OnBack onBack)
            {
                Back = onBack;
            }

            public readonly OnBack Back;
        }
    }
}
