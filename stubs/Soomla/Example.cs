// Stands in for the Soomla store example's assets and event handler, as the game uses them (coin packs, purchase -> InAppScript).
using System.Collections.Generic;

namespace Soomla.Store.Example
{
    public class MuffinRushAssets : IStoreAssets
    {
        // Item ids as InAppScript.GetPackageName names the packages.
        public static VirtualCurrencyPack coins01 = new VirtualCurrencyPack("360 coins", "coins_01", 360);
        public static VirtualCurrencyPack coins02 = new VirtualCurrencyPack("1080 coins", "coins_02", 1080);
        public static VirtualCurrencyPack coins03 = new VirtualCurrencyPack("1920 coins", "coins_03", 1920);
        public static VirtualCurrencyPack coins04 = new VirtualCurrencyPack("4320 coins", "coins_04", 4320);
        public static VirtualCurrencyPack coins05 = new VirtualCurrencyPack("9360 coins", "coins_05", 9360);
        public static VirtualCurrencyPack coins06 = new VirtualCurrencyPack("21600 coins", "coins_06", 21600);
        public static VirtualCurrencyPack coins07 = new VirtualCurrencyPack("26400 coins", "coins_07", 26400);
        public static VirtualCurrencyPack coins08 = new VirtualCurrencyPack("64800 coins", "coins_08", 64800);
        public static VirtualCurrencyPack specialcoins = new VirtualCurrencyPack("special 4500 coins", "specialcoins", 4500);
        public static VirtualCurrencyPack specialcoins02 = new VirtualCurrencyPack("special 3120 coins", "specialcoins02", 3120);

        public VirtualCurrencyPack[] GetCurrencyPacks() => new[]
            { coins01, coins02, coins03, coins04, coins05, coins06, coins07, coins08, specialcoins, specialcoins02 };
    }

    /// <summary>Hands the store's purchase events to the game. The newest handler replaces an older one.</summary>
    public class ExampleEventHandler
    {
        static ExampleEventHandler current;

        public ExampleEventHandler()
        {
            if (current != null)
            {
                StoreEvents.OnMarketPurchase -= current.onMarketPurchase;
                StoreEvents.OnMarketPurchaseCancelled -= current.onMarketPurchaseCancelled;
            }
            current = this;
            StoreEvents.OnMarketPurchase += onMarketPurchase;
            StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCancelled;
        }

        public void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra)
        {
            var purchase = new purC
            {
                id = pvi.ItemId,
                payload = payload,
                orderId = extra.TryGetValue("orderId", out var order) ? order : string.Empty,
                purchaseToken = extra.TryGetValue("purchaseToken", out var token) ? token : string.Empty,
            };
            InAppScript._inapp.InAppPurchaseCompleted(purchase);
        }

        public void onMarketPurchaseCancelled(PurchasableVirtualItem pvi)
        {
            if (InAppScript._inapp) InAppScript._inapp.InAppPurchaseCancel();
        }
    }
}
