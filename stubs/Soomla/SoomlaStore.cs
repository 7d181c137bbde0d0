// Stands in for the Soomla store plug-in on the Bazaar market: purchases are unpaid (cancelled) unless a test called PayNextPurchase.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
    public class PurchasableVirtualItem
    {
        public string ItemId;
        public string Name;
        public PurchasableVirtualItem(string name, string itemId) { Name = name; ItemId = itemId; }
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public int CurrencyAmount;
        public VirtualCurrencyPack(string name, string itemId, int amount) : base(name, itemId) { CurrencyAmount = amount; }
    }

    public interface IStoreAssets
    {
        VirtualCurrencyPack[] GetCurrencyPacks();
    }

    public class VirtualItemNotFoundException : Exception
    {
        public VirtualItemNotFoundException(string itemId) : base("Virtual item was not found: " + itemId) { }
    }

    public static class StoreEvents
    {
        /// <summary>The market charged the player: item, developer payload, extra (orderId, purchaseToken).</summary>
        public static event Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static event Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;

        internal static void Purchased(PurchasableVirtualItem item, string payload, Dictionary<string, string> extra) =>
            OnMarketPurchase?.Invoke(item, payload, extra);
        internal static void Cancelled(PurchasableVirtualItem item) => OnMarketPurchaseCancelled?.Invoke(item);
    }

    public static class SoomlaStore
    {
        /// <summary>Each BuyItem: "item payload -> paid token" or "item payload -> cancelled".</summary>
        public static readonly List<string> Log = new List<string>();
        static readonly Dictionary<string, PurchasableVirtualItem> items = new Dictionary<string, PurchasableVirtualItem>();
        static int paidPurchases;

        public static bool Initialized { get; private set; }

        public static bool Initialize(IStoreAssets storeAssets)
        {
            items.Clear();
            foreach (var pack in storeAssets.GetCurrencyPacks()) items[pack.ItemId] = pack;
            Initialized = true;
            Debug.Log("Soomla: store initialized with " + items.Count + " items");
            return true;
        }

        /// <summary>Test hook: the player pays for the next purchase (only tests call this).</summary>
        public static void PayNextPurchase() { paidPurchases++; }

        /// <summary>
        /// BuyItem raises OnMarketPurchase or OnMarketPurchaseCancelled before it returns, with a
        /// made-up order token. The real store instead answers later, after the market's purchase
        /// screen.
        /// </summary>
        internal static void Buy(string itemId, string payload)
        {
            if (!items.TryGetValue(itemId, out var item)) throw new VirtualItemNotFoundException(itemId);
            if (paidPurchases > 0)
            {
                paidPurchases--;
                string token = "BZ" + Guid.NewGuid().ToString("N").Substring(0, 16);
                Log.Add(itemId + " " + payload + " -> paid " + token);
                Debug.Log("Soomla: market purchase " + itemId + " paid, token " + token);
                StoreEvents.Purchased(item, payload, new Dictionary<string, string> { { "orderId", token }, { "purchaseToken", token } });
            }
            else
            {
                Log.Add(itemId + " " + payload + " -> cancelled");
                Debug.Log("Soomla: market purchase " + itemId + " cancelled (not paid)");
                StoreEvents.Cancelled(item);
            }
        }
    }

    public static class StoreInventory
    {
        public static void BuyItem(string itemId, string payload) => SoomlaStore.Buy(itemId, payload);
    }
}
