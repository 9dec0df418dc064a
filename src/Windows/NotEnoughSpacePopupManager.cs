/*
 * Runs the popup shown when the backpack has no room, offering to grow it for dublons or for a
 * rewarded video. Open stores the caller's success and cancel callbacks. Show works out the next
 * backpack size and cost from the settings and renders them. The view's buttons lead into
 * OnExtend, OnBuyVideo, OnBuyVideoOrDublons or OnClose. Each successful purchase ends in
 * OnEnoughDublons, which grows the backpack, runs the success callback and fires Back, while
 * closing without buying runs the cancel callback; _nextSize and _nextCost are written by Show and
 * read by these handlers.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Acme.Gui.Abstractions;
using Acme.Gui.Controllers;
using Acme.Gui.Interfaces;
using Acme.Gui.Signals;
using DefaultNamespace;
using Survival.Drag;
using Survival.Signals;
using Survival.Views.UIView;
using Zenject;
using Acme.Localization.Controllers;
using Containers;
using Containers.Models;
using Dublons.Signals;


namespace Survival.Windows
{
    public class NotEnoughSpacePopupManager : AbstractWindowManager, IOpen<Action[]>, IPopUp
    {
        public NotEnoughSpacePopupManager(
                UINotEnoughSpacePopup view,
                [Inject(Id = "backpack")] IStorage inventory,
                ExtendableBackpackSettings settings,
                InventoryNext inventoryNext,
                LocalizationManager localization,
                Transitions transitions,
                AdvertiseShow advertiseShow,
                DublonSignals dublonSignals
        ) : base(view)
        {
            this._view = view;
            this._localization = localization;
            this._inventory = inventory;
            this._settings = settings;
            this._inventoryNext = inventoryNext;
            this._dublonSignals = dublonSignals;
            this._transitions = transitions;
            this._advertiseShow = advertiseShow;
        }

        private readonly UINotEnoughSpacePopup _view;
        private readonly LocalizationManager _localization;
        private readonly IStorage _inventory;
        private readonly ExtendableBackpackSettings _settings;
        private readonly InventoryNext _inventoryNext;
        private readonly DublonSignals _dublonSignals;
        private readonly Transitions _transitions;
        private readonly AdvertiseShow _advertiseShow;
        /// <summary>
        /// Target cell count and price of the next backpack step, written by RefreshNext; left
        /// unchanged when the backpack is already at its maximum size.
        /// </summary>
        private int _nextCost;
        private int _nextSize;
        /// <summary>
        /// Callbacks supplied by Open; they are invoked without a null check, so Open must run
        /// before any close or purchase handler.
        /// </summary>
        private Action _onExtend;
        private Action _onNotExtend;


        public override void Listen()
        {
            // Three view slots map to OnClose, so each of those dismissals also runs the cancel
            // callback.
            _view.Listen(OnClose, OnClose, OnExtend, OnClose, OnBuyVideo, OnBuyVideoOrDublons);
        }

        public override void Unlisten()
        {
            _view.Unlisten();
        }

        public override void Show()
        {
            string description;
            RefreshNext(out description);
            _view.Refresh(description, _nextCost);
            base.Show();
        }

        private void OnClose()
        {
            _transitions.Back.Fire();
            // Back is fired before the cancel callback, so the popup is already leaving when the
            // caller reacts.
            _onNotExtend();
        }

        private void OnBuyVideoOrDublons()
        {
            var data = new VideoOrDublonsPopupManager.Data
            {
                OnDublons = () =>
                {
                    // Mathf.Abs makes the charge positive so it matches the DublonsCost shown in
                    // the chooser; if the subtraction fails, only Back is fired.
                    _dublonSignals.DublonSubtract.Fire(Mathf.Abs(_nextCost), () =>
                        {
                            OnEnoughDublons();
                            _transitions.Back.Fire();
                        }, () => _transitions.Back.Fire(),
                        "backpack_extension");
                },
                OnVideo = () =>
                {
                    // Back is fired right after the video is requested; the extension itself
                    // happens later in OnVideoSucces if the video completes.
                    OnYes();
                    _transitions.Back.Fire();
                },
                DublonsCost = Mathf.Abs(_nextCost),
                Uid = "NotEnoughSpace"
            };
            _transitions.VideoOrDublons.Fire(data);
        }

        private void OnBuyVideo()
        {
            YesNoPopupManager.Data data = new YesNoPopupManager.Data
            {
                OnYes = OnYes,
                Uid = "CellVideo"
            };
            _transitions.YesNoPopup.Fire(data);
        }

        private void OnYes()
        {
            _advertiseShow.ShowVideo("backpack_extension", OnVideoSucces, null);
        }

        private void OnVideoSucces(Advertising.Enums.Result result)
        {
            // Any result other than Success leaves the backpack unchanged.
            if (result != Advertising.Enums.Result.Success) return;
            OnEnoughDublons();
        }

        private void OnExtend()
        {
            // The backpack only grows through OnEnoughDublons, which the subtraction calls once it
            // has taken the price.
            _dublonSignals.DublonSubtract.Fire(_nextCost, OnEnoughDublons, null, "backpack_extension");
        }

        private void OnEnoughDublons()
        {
            // In the scene at build index 1 the backpack storage is resized in place to _nextSize;
            // in any other scene growth is handed off by firing InventoryNext.
            if (SceneManager.GetActiveScene().buildIndex == 1)
            {
                ((Storage)_inventory).Resize(_nextSize);
            }
            else
            {
                _inventoryNext.Fire();
            }

            _onExtend();
            _transitions.Back.Fire();
        }

        public void Open(Action[] values)
        {
            // values[0] is required, so an empty array throws; a missing or null second entry
            // becomes a no-op so OnClose can always invoke it.
            _onExtend = values[0];
            if (values.Length < 2 || values[1] == null)
            {
                _onNotExtend = () => { };
                return;
            }
			
            _onNotExtend = values[1];
        }

        private void RefreshNext(out string description)
        {
            // At max size the popup shows the full-inventory state with the plain text, and no new
            // price is computed.
            if (_inventory.Cells.Length >= _settings.MaxSize("Backpack"))
            {
                _view.InventoryFull(true);
                description = _localization.Get("Popups.NotEnoughSpace.Description");
            }
            else
            {
                _view.InventoryFull(false);
                description = _localization.Get("Popups.NotEnoughSpaceEx.Description");
                int currentSize = _inventory.Cells.Length;
                _settings.Next("Backpack", _inventory.Cells.Length, out _nextSize, out _nextCost);
                // The localized text is filled in with the number of cells gained: 20 current
                // cells and a next size of 25 fill in 5.
                description = string.Format(description, _nextSize - currentSize);
            }
        }

        /// <summary>
        /// Groups the window transitions this popup fires: Back closes the top window, and the
        /// other two open the confirm popup and the video-or-dublons popup.
        /// </summary>
        public class Transitions
        {
            public Transitions(WindowsController window, OnBack back)
            {
                Back = back;
                YesNoPopup = window.Window<YesNoPopupManager, YesNoPopupManager.Data>();
                VideoOrDublons = window.Window<VideoOrDublonsPopupManager, VideoOrDublonsPopupManager.Data>();
            }

            public OpenSignal<YesNoPopupManager, YesNoPopupManager.Data> YesNoPopup;
            public OpenSignal<VideoOrDublonsPopupManager, VideoOrDublonsPopupManager.Data> VideoOrDublons;
            public OnBack Back;
        }
    }
}
