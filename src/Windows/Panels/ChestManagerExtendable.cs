/*
 * Manages the chest panel of the current station: it shows the chest's storage beside the player's
 * inventory, moves whole contents between them, and sells extra chest cells for dublons or a
 * rewarded video. Listen captures the station's input storage as _storage, registers it with the
 * selection manager together with the belt and equipment, and binds the view callbacks; Unlisten
 * undoes the same registrations with that captured storage. A transfer reports whether everything
 * fitted, and a failed take opens the not-enough-space popup so the take can be retried after the
 * backpack grows. RefreshNext keeps _nextSize and _nextCost for the next chest step; the purchase
 * paths consume them and recompute them after each resize.
 */
using System;
using UnityEngine;
using Containers;
using Containers.Controllers;
using Containers.Models;
using Acme.Gui.Controllers;
using Acme.Gui.Interfaces;
using Acme.Gui.Signals;
using DefaultNamespace;
using Dublons.Signals;
using Survival.Controllers;
using Survival.Drag;
using Survival.Signals;
using Survival.Views.UIPanels;
using Survival.Widgets;
using Things.Models;
using Zenject;

namespace Survival.Windows.Panels
{
    public class ChestManagerExtendable : IBackpack, IPanel
    {
        public ChestManagerExtendable(
                UIChestPanelExtendable view,
                UIDragItem dragItem,
                StationManager stationManager,
                ExtendableBackpackSettings settings, Transitions transitions, DublonSignals dublonSignals,
                ContainersFactory containersFactory, AdvertiseShow advertiseShow, SelectionManager selection,
                DragInventoryManagerExtendable inventoryManager, [Inject(Id = "belt")] IStorage belt,
                [Inject(Id = "equipment")] IStorage equipment,
                PutInPlayer putInPlayer, InventoryInfoManagerNEW inventoryInfoManagerNew
        )
        {
            this._view = view;
            this._selection = selection;
            this._inventoryManager = inventoryManager;
            this._dragItem = dragItem;
            this._stationManager = stationManager;
            this._settings = settings;
            this._transitions = transitions;
            this._dublonSignals = dublonSignals;
            this._containersFactory = containersFactory;
            this._advertiseShow = advertiseShow;
            _inventoryInfoManagerNew = inventoryInfoManagerNew;
            _putInPlayer = putInPlayer;
            _belt = belt;
            _equipment = equipment;
        }

        public string Uid => "ChestExtendable";

        public void Attach(Transform parent)
        {
            _view.Attach(parent);
        }

        public void Detach()
        {
            _view.Detach();
        }

        private readonly UIChestPanelExtendable _view;
        private readonly SelectionManager _selection;
        private readonly DragInventoryManagerExtendable _inventoryManager;
        private readonly UIDragItem _dragItem;
        private readonly StationManager _stationManager;
        private readonly ExtendableBackpackSettings _settings;
        private readonly Transitions _transitions;
        private readonly DublonSignals _dublonSignals;
        private readonly ContainersFactory _containersFactory;
        private readonly AdvertiseShow _advertiseShow;
        private readonly InventoryInfoManagerNEW _inventoryInfoManagerNew;
        private readonly PutInPlayer _putInPlayer;
        private readonly IStorage _belt;
        private readonly IStorage _equipment;
        /// <summary>
        /// Chest storage captured in Listen; RefreshNext, Next and Unlisten all use it, so Listen
        /// must run first.
        /// </summary>
        private IStorage _storage;
        private int _nextSize;
        private int _nextCost;

        public void Listen()
        {
            // The storage is read once here, and every later step in Listen works on this same
            // reference.
            _storage = _stationManager.Current.StorageInput;
            _view.SetInventory(_storage);
            _selection.Register(_storage, _belt, _equipment);
            _selection.Listen(Refresh);
            _view.Listen(OnInventoryClick, OnInventoryDrag, OnBuy, OnBuyVideo, _dragItem, OnPut, OnGet);
            // RefreshNext runs before Refresh so the purchase buttons and price are set when the
            // panel first draws.
            RefreshNext();
            Refresh();
            _selection.Refresh();
            _putInPlayer.Listen(OnPutInPlayer);
        }

        public void Unlisten()
        {
            _selection.Unlisten(Refresh);
            _selection.Unregister(_storage, _belt, _equipment);
            _view.Unlisten();
            _putInPlayer.Unlisten(OnPutInPlayer);
        }

        private void OnGet()
        {
            var success = TransferBetweenStorages(_stationManager.Current.StorageInput, _inventoryManager.Inventory);
            if (!success)
            {
                // OnGet itself is passed as the success callback, so after the backpack is
                // extended the whole take is attempted again.
                _transitions.NotEnoughSpace.Fire(new Action[] { OnGet });
            }
        }

        private void OnPut()
        {
            // The result is ignored: anything that does not fit simply stays in the backpack
            // inventory.
            TransferBetweenStorages(_inventoryManager.Inventory, _stationManager.Current.StorageInput);
        }

        private void OnPutInPlayer()
        {
            _inventoryInfoManagerNew.PutInPlayer();
        }

        /// <summary>
        /// Moves the stacks of one storage into another in two passes, first topping up matching
        /// stacks and then using empty cells. Both views are then refreshed, and the result is true
        /// only when no source cell still holds a thing.
        /// </summary>
        private bool TransferBetweenStorages(IStorage @from, IStorage to)
        {
            Cell[] toCells = to.Cells;
            Cell[] fromCells = @from.Cells;

            //add to existing
            for (int j = 0; j < fromCells.Length; j++)
            {
                if (fromCells[j] == null || fromCells[j].Thing == null)
                    continue;

                for (int i = 0; i < toCells.Length; i++)
                {
                    if (toCells[i] == null || toCells[i].Thing == null)
                        continue;

                    var thing = toCells[i].Thing.Uid;

                    // Stacks match on the thing's Uid.Uid, and a destination stack already at
                    // StackSize is skipped.
                    if (thing.Uid == fromCells[j].Thing.Uid.Uid && toCells[i].Quantity < toCells[i].Thing.StackSize)
                    {
                        // Example with StackSize 10: a source of 3 onto a stack of 5 fits, so the
                        // stack becomes 8, the source is reset and the inner loop stops.
                        if (fromCells[j].Quantity + toCells[i].Quantity <= toCells[i].Thing.StackSize)
                        {
                            toCells[i].Add(fromCells[j].Quantity);
                            fromCells[j].Reset();
                            break;
                        }
                        else
                        {
                            // Otherwise the destination is filled to StackSize and only the excess
                            // stays: a source of 7 onto a stack of 6 moves 4, leaving 3 to try
                            // against the next matching stack.
                            var free = toCells[i].Thing.StackSize - toCells[i].Quantity;
                            toCells[i].Add(free);
                            fromCells[j].Remove(free);
                        }
                    }
                }
            }

            //add to free cell
            for (int j = 0; j < fromCells.Length; j++)
            {
                if (fromCells[j] == null || fromCells[j].Thing == null)
                    continue;

                for (int i = 0; i < toCells.Length; i++)
                {
                    // Whatever the first pass left is moved whole into empty destination cells
                    // with its durability, and the source cell is reset.
                    if (toCells[i] == null || toCells[i].Thing == null)
                    {
                        toCells[i].Set(fromCells[j].Thing, fromCells[j].Quantity, fromCells[j].Durability);
                        fromCells[j].Reset();
                    }
                }
            }

            Refresh();
            _inventoryManager.Refresh();

            // Any source cell still holding a thing means something did not fit.
            for (int j = 0; j < fromCells.Length; j++)
            {
                if (fromCells[j] != null && fromCells[j].Thing != null)
                    return false;
            }

            return true;
        }

        private void OnInventoryClick(int index, IStorage storage)
        {
            _selection.OnClick(index, storage);
        }

        private void OnInventoryDrag(int index, IStorage storage)
        {
            _selection.OnDrag(index, storage);
        }


        private void OnBuy()
        {
            // The delayed subtraction hands OnEnoughDublons a continuation, which goes on to the
            // extend-storage popup; NextWithRefresh is given as the other callback.
            _dublonSignals.DublonDelayedSubtract.Fire(_nextCost, OnEnoughDublons, NextWithRefresh, "chest_extension");
        }

        private void OnBuyVideo()
        {
            var data = new VideoOrDublonsPopupManager.Data
            {
                OnDublons = () =>
                {
                    // RefreshNext can leave _nextCost negative, so the magnitude is what is
                    // charged and what is shown as DublonsCost.
                    _dublonSignals.DublonSubtract.Fire(Mathf.Abs(_nextCost), () =>
                        {
                            NextWithRefresh();
                            _transitions.Back.Fire();
                        }, () => _transitions.Back.Fire(),
                        "chest_extension");
                },
                OnVideo = () =>
                {
                    OnYes();
                    _transitions.Back.Fire();
                },
                DublonsCost = Mathf.Abs(_nextCost),
                Uid = "NotEnoughSpace"
            };
            _transitions.VideoOrDublons.Fire(data);
        }

        private void OnYes()
        {
            _advertiseShow.ShowVideo("chest_extension", OnVideoSucces, null);
        }

        private void OnVideoSucces(Advertising.Enums.Result result)
        {
            // Only a completed video grows the chest; any other result changes nothing.
            if (result != Advertising.Enums.Result.Success) return;
            NextWithRefresh();
        }

        private void OnEnoughDublons(Action onNext)
        {
            var data = new ExtendStoragePopupManager.Data
            {
                Actions = new[] { onNext },
                Storage = _storage,
                Type = "Chest"
            };
            _transitions.ExtendStorage.Fire(data);
        }

        private void Next()
        {
            // The factory resizes the storage by uid, and the view is rebound to _storage so it
            // draws the new cell count.
            _containersFactory.ResizeStorage(_storage.Uid, _nextSize);
            _view.SetInventory(_storage);
        }

        private void NextWithRefresh()
        {
            Next();
            // After a resize, the next step's size and cost are recomputed from the new cell count
            // before the view refreshes.
            RefreshNext();
            Refresh();
        }

        private void Refresh()
        {
            _view.Refresh();
            // The two flags say whether the chest, and then the backpack inventory, hold anything
            // to move.
            _view.RefreshButtons(!IsStorageEmpty(_stationManager.Current.StorageInput),
                    !IsStorageEmpty(_inventoryManager.Inventory));
        }

        private bool IsStorageEmpty(IStorage storage)
        {
            // A storage with no cells, or with only null or empty cells, counts as empty.
            for (int i = 0; i < storage.Cells.Length; i++)
            {
                if (storage.Cells[i] != null && storage.Cells[i].Thing != null) return false;
            }

            return true;
        }

        private void RefreshNext()
        {
            // At the chest's maximum size both buttons are hidden, and the previous _nextSize and
            // _nextCost are kept.
            if (_storage.Cells.Length >= _settings.MaxSize("Chest"))
            {
                _view.SetButtonVisible(false, false, 180);
                return;
            }

            _settings.Next("Chest", _storage.Cells.Length, out _nextSize, out _nextCost);
            // A negative cost from the settings selects a different button layout instead of
            // showing the plain buy button.
            if (_nextCost < 0)
            {
                _view.SetButtonVisible(false, true, 180);
            }
            else
            {
                _view.SetButtonVisible(true);
            }

            _view.Refresh(_nextCost, _storage);
        }

        /// <summary>
        /// Signals this panel uses to open the extend-storage, confirm, not-enough-space and
        /// video-or-dublons windows, plus Back to close the top one.
        /// </summary>
        public class Transitions
        {
            public Transitions(WindowsController window, OnBack back)
            {
                ExtendStorage = window.Window<ExtendStoragePopupManager, ExtendStoragePopupManager.Data>();
                YesNoPopup = window.Window<YesNoPopupManager, YesNoPopupManager.Data>();
                NotEnoughSpace = window.Window<NotEnoughSpacePopupManager, Action[]>();
                VideoOrDublons = window.Window<VideoOrDublonsPopupManager, VideoOrDublonsPopupManager.Data>();
                Back = back;
            }

            public readonly OpenSignal<ExtendStoragePopupManager, ExtendStoragePopupManager.Data> ExtendStorage;
            public readonly OpenSignal<YesNoPopupManager, YesNoPopupManager.Data> YesNoPopup;
            public readonly OpenSignal<NotEnoughSpacePopupManager, Action[]> NotEnoughSpace;
            public readonly OpenSignal<VideoOrDublonsPopupManager, VideoOrDublonsPopupManager.Data> VideoOrDublons;
            public readonly OnBack Back;
        }
    }
}
