// Stand-ins for the services the game calls: analytics (Acme.Analytics, Adrvertise.AnalyticsRaft) log each
// event; the ad network (DefaultNamespace.AdvertiseShow) shows a "video" that always answers Success;
// the store (Acme.Market, Acme.Merchant, MarketProxy) answers unpaid unless a test sets Paid, and holds
// the prices of the IAP catalogue it is given.
using System;
using System.Collections.Generic;
using System.Linq;
using Acme.Market;
using Acme.Merchant;
using Advertising.Enums;
using UnityEngine;

namespace Acme.Analytics
{
    public class AnalyticsManager
    {
        public void Event(string name, Dictionary<string, object> parameters)
        {
            Debug.Log($"[Analytics] {name} {string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))}");
        }
    }
}

namespace Adrvertise
{
    public class AnalyticsRaft
    {
        public void OpenSpecialOffer() => Debug.Log("[AnalyticsRaft] special offer opened");
        public void ClickOnPurchseInSpecialOffer() => Debug.Log("[AnalyticsRaft] special offer purchase clicked");
        public void CloseSpecialOffer() => Debug.Log("[AnalyticsRaft] special offer closed");
        public void OnCraftBuilding(string uid) => Debug.Log($"[AnalyticsRaft] building crafted {uid}");
        public void OnStudyRecipe(string uid) => Debug.Log($"[AnalyticsRaft] recipe studied {uid}");
        public void UpLevel(int level) => Debug.Log($"[AnalyticsRaft] level {level}");
    }
}

namespace Advertising.Enums
{
    public enum Result
    {
        Success,
        Failed
    }
}

namespace DefaultNamespace
{
    public class AdvertiseShow
    {
        public bool IsDisabled { get; private set; }

        public void ShowVideo(string placement, Action<Result> onComplete, string parameter)
        {
            Debug.Log($"[Advertise] video {placement}");
            onComplete(Result.Success);
        }

        public void DisableAdvertise() => IsDisabled = true;
    }
}

namespace Acme.Merchant
{
    public class Product
    {
        public string Uid;
    }

    public class Valuable
    {
        public Product Product;
        public int Amount;
    }

    public class IAPItem
    {
        public string Uid;
        public string Price;
        public List<Valuable> Rewards;
    }

    public class IAPsDataBase
    {
        public List<IAPItem> Items;

        public IAPItem Get(string uid) => Items.First(i => i.Uid == uid);
    }
}

namespace Acme.Market
{
    public enum Response
    {
        Successful,
        Failed
    }

    public class Goods
    {
        public string Uid;
        public List<Valuable> Reward;
    }
}

namespace Plugins.Extensions.Acme.Market.Controllers
{
    public class MarketProxy
    {
        private readonly IAPsDataBase _catalogue;

        public MarketProxy(IAPsDataBase catalogue)
        {
            _catalogue = catalogue;
        }

        public bool Paid { get; set; }

        public string Price(string uid) => _catalogue.Get(uid).Price;

        public void Buy(string uid, Action<Goods, Response> onComplete)
        {
            Debug.Log($"[Market] buy {uid}: {(Paid ? "paid" : "not paid")}");
            var goods = new Goods { Uid = uid, Reward = _catalogue.Get(uid).Rewards };
            onComplete(goods, Paid ? Response.Successful : Response.Failed);
        }
    }
}
