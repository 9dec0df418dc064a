/*
 * Runs the special-offer window. It fills the view from the "special_offer" purchase entry on
 * Initialize and on every Show, splitting rewards into the Dublon amount and the other items. A
 * buy goes through MarketProxy. On success, the window closes, a purchase-done popup opens, and
 * each reward is granted. Advertising is then disabled and the purchase is recorded in
 * SpecialOfferStarter. Closing fires back and, one second later, an interface refresh.
 */
using System;
using System.Collections.Generic;
using Acme.Cloud.DataService.Interfaces;
using Acme.Gui.Abstractions;
using Acme.Gui.Controllers;
using Acme.Gui.Signals;
using Acme.Market;
using Acme.Merchant;
using Adrvertise;
using Containers.Controllers;
using DefaultNamespace;
using Dublons.Signals;
using Plugins.Extensions.Acme.Market.Controllers;
using Survival.SpecialOfferModul;
using Survival.Views.UIView;
using Things.Models;
using UnityEngine;
using Zenject;
using Survival.Signals;
using InteractableInterface.Signals;

namespace Survival.Windows.Panels
{
    public class SpecialOfferManager : AbstractWindowManager, IInitializable
    {
        private const string UID_SPECIAL_OFFER = "special_offer";
        private readonly UISpecialOffer _view;
        private readonly OnBack _onBack;
        private readonly IAPsDataBase _iaPsDataBase;
        private readonly Items _items;
        private readonly MarketProxy _marketController;
        private readonly Transitions _transitions;
        private readonly AdvertiseShow _advertise;
        private readonly DublonSignals _dublonSignals;
        private readonly AddItem _addItem;
        private readonly StackContainer _container;
        private readonly InventoryNext _inventoryNext;
        private readonly AnalyticsRaft _analyticsRaft;
        private readonly SpecialOfferStarter _specialOfferStarter;
        private readonly Other.Loading _loading;
        private readonly UpdateInterfaceTree _updateInterface;
        private readonly SpecialOfferIconManager _specialOfferIconManager;

        public SpecialOfferManager(UISpecialOffer view, OnBack onBack, IAPsDataBase iaPsDataBase, Items items, MarketProxy marketController, Transitions transitions, AdvertiseShow advertise, DublonSignals dublonSignals,
            AddItem addItem, StackContainer container, InventoryNext inventoryNext, AnalyticsRaft analyticsRaft, SpecialOfferStarter specialOfferStarter, 
            UpdateInterfaceTree updateInterfaceTree, Other.Loading loading) : base(view)
        {
            _view = view;
            _onBack = onBack;
            _iaPsDataBase = iaPsDataBase;
            _items = items;
            _marketController = marketController;
            _transitions = transitions;
            _advertise = advertise;
            _dublonSignals = dublonSignals;
            _addItem = addItem;
            _container = container;
            _inventoryNext = inventoryNext;
            _analyticsRaft = analyticsRaft;
            _specialOfferStarter = specialOfferStarter;
            _loading = loading;
            _updateInterface = updateInterfaceTree;
        }

        public void Initialize()
        {
            RefreshData();   
        }

        public override void Show()
        {
            base.Show();
            RefreshData();
        }

        private void RefreshData()
        {
            _view.SetData(GetRealMoneyCost(UID_SPECIAL_OFFER), GetCoins(UID_SPECIAL_OFFER), GetItems(UID_SPECIAL_OFFER),
                GetAmountItem(UID_SPECIAL_OFFER));
        }

        private string GetRealMoneyCost(string iapUid)
        {
            return _marketController.Price(iapUid);
        }

        /// <summary>
        /// Returns the first Dublon reward's amount, or "0" when there is none.
        /// </summary>
        private string GetCoins(string iapUid)
        {
            IAPItem iapItem = _iaPsDataBase.Get(iapUid);
            foreach (var valuable in iapItem.Rewards)
            {
                if (valuable.Product.Uid == "Dublon")
                    return valuable.Amount.ToString();
            }
            return "0";
        }

        /// <summary>
        /// Filters the rewards the same way and in the same order as GetAmountItem, so index i in
        /// both lists refers to the same reward, as SetData requires.
        /// </summary>
        private List<Item> GetItems(string iapUid)
        {
            IAPItem iapItem = _iaPsDataBase.Get(iapUid);
            List<Item> items = new List<Item>();
            foreach (var valuable in iapItem.Rewards)
            {
                if(valuable.Product.Uid != "Dublon")
                {
                    items.Add(_items.Get(valuable.Product.Uid));
                }
            }
            return items;
        }

        private List<int> GetAmountItem(string iapUid)
        {
            IAPItem iapItem = _iaPsDataBase.Get(iapUid);
            List<int> amounts = new List<int>();
            foreach (var valuable in iapItem.Rewards)
            {
                if (valuable.Product.Uid != "Dublon")
                {
                    amounts.Add(valuable.Amount);
                }
            }
            return amounts;
        }

        public override void Listen()
        {
            _view.Listen(OnBuy, OnClose);
        }

        private void OnBuy()
        {
            _analyticsRaft.ClickOnPurchseInSpecialOffer();
            // The result arrives in OnCompleteBuy with the goods and a response code.
            _marketController.Buy(UID_SPECIAL_OFFER, OnCompleteBuy);
        }

        private void OnFail()
        {
            if(_loading != null)
            {
                _loading.Stop();
            }
        }

        private void OnCompleteBuy(Goods buyGoods, Response response)
        {
            // Any non-successful response only stops the loading indicator, and the window stays
            // open.
            if (response != Response.Successful)
            {
                OnFail();
                return;
            }

            // Loading stops first, then the window closes, and the purchase-done popup opens
            // before rewards are granted.
            _loading.Stop();
            _onBack.Fire();
            _transitions.PurchaseDone.Fire(buyGoods);
            foreach (var valuable in buyGoods.Reward)
            {
                // Dublons go through their own signal tagged with the offer uid. Other items are
                // added only if the container has room; otherwise InventoryNext fires instead of
                // AddItem for that reward.
                if(valuable.Product.Uid.Equals("Dublon"))
                {
                    _dublonSignals.DublonAdd.Fire(valuable.Amount, UID_SPECIAL_OFFER);
                }
                else if(_container.IsEnoughSpace(_items.Get(valuable.Product.Uid).Uid, valuable.Amount))
                {
                    _addItem.Fire(valuable.Product.Uid, valuable.Amount);
                }
                else
                {
                    _inventoryNext.Fire();
                }
            }

            _advertise.DisableAdvertise();
            // Recording the purchase stops SpecialOfferStarter from showing the offer again.
            _specialOfferStarter.BuyOffer();
        }

        private void OnClose()
        {
            _analyticsRaft.CloseSpecialOffer();
            _onBack.Fire();
            // The interface refresh runs one second after the window is dismissed.
            DG.Tweening.DOVirtual.DelayedCall(1f, () =>
            {
                _updateInterface.Fire();
                Debug.Log("[SpecialOfferManager] Update!!!");
            });
        }

        public override void Unlisten()
        {
            base.Unlisten();
            _view.Unlisten();
        }

        /// <summary>
        /// Opens the purchase-done popup with the bought goods.
        /// </summary>
        public class Transitions
        {
            public readonly OpenSignal<PurchaseDonePopupManager, Goods> PurchaseDone;
            
            public Transitions(WindowsController window)
            {
                PurchaseDone = window.Window<PurchaseDonePopupManager, Goods>();
            }
        }
    }
}
