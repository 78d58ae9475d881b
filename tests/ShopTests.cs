/*
 * Checks in-app buying at two levels. Through the running game, the native hook store_set_paid
 * decides whether a buy is paid, and the tests watch the shop's lock, its curtain and
 * Player.Money. On its own, iOSAppPurchase is fed text replies through the NativeReplies fake.
 * Product lists use "##" between items and ":" between id, price, title and description. Purchase
 * replies are either "Error:" plus a message, or an id with an optional ":" and key.
 */
using System;
using System.Runtime.InteropServices;
using Assets.Scripts.IAP;
using UnityEngine;
using Xunit;

public class ShopTests : GameTest
{
    /// <summary>
    /// Bound to a function linked into the running process. Setting it to 1 makes the next buys
    /// come back paid.
    /// </summary>
    [DllImport("__Internal")]
    static extern void store_set_paid(int paid);

    static ShopWindowControl Shop => Find<ShopWindowControl>("ShopWindow");

    [Fact]
    public void APaidPackCreditsItsCoinsThatOutliveARestart()
    {
        StartToMenu();
        Click("Shop");
        store_set_paid(1);
        try
        {
            Click("Buy300");
            Assert.True(WaitFor(() => Player.Money == 300, 3));
        }
        finally
        {
            // The hook is reset in finally, so later tests get the unpaid answer even when an
            // assertion throws.
            store_set_paid(0);
        }
        // After the path is set again, Money must still read 300, so the credit has reached the
        // saved prefs.
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        Assert.Equal(300, Player.Money);
    }

    [Fact]
    public void BuyingLocksTheShopAndAnUnpaidAnswerUnlocksItWithNoCoins()
    {
        StartToMenu();
        Assert.True(IAPManager.PurchaseManager.IsInitialized);
        Assert.Equal(5, IAPManager.PurchaseManager.Items.Length);
        Click("Shop");
        Click("Buy100");
        // A z of -5 on Load marks the shop as locked while a purchase waits. A z of -100 marks it
        // as unlocked again.
        Assert.Equal(-5, Shop.Load.transform.localPosition.z);
        Click("Back");
        Host.RunFor(0.6f);
        // Back while a purchase waits does not leave the shop.
        Assert.True(Shown("ShopWindow"));
        Assert.True(WaitFor(() => Shop.Load.transform.localPosition.z == -100, 3));
        Assert.Equal(0, Shop.curtain.color.a);
        Assert.Equal(0, Player.Money);
        Click("Back");
        Assert.True(WaitFor(() => Shown("MainWindow") && !Shown("ShopWindow")));
    }

    /// <summary>
    /// Replies are raised at once, inside Init and Purchase. Both calls would throw if nothing had
    /// subscribed, so iOSAppPurchase must subscribe in its constructor.
    /// </summary>
    class NativeReplies : IAppPurchaseManager
    {
        public event Action<string> OnInitializationComplete;
        public event Action<string> OnPurchaseComplete;
        public void Init(string reply) => OnInitializationComplete(reply);
        public void Purchase(string reply) => OnPurchaseComplete(reply);
    }

    [Fact]
    public void ProductListIsReadFromTheNativeReply()
    {
        var native = new NativeReplies();
        var store = new iOSAppPurchase(native);
        ItemInformation[] told = null;
        store.OnInitializationComplete += items => told = items;
        native.Init("a.money100:0.99:100 coins:Coins##a.money300:1.99:300 coins:More coins");
        Assert.True(store.IsInitialized);
        // The list handed to the event is the very array kept in Items.
        Assert.Same(store.Items, told);
        Assert.Equal(new[] { "a.money300", "1.99", "300 coins", "More coins" },
            new[] { told[1].Id, told[1].Price, told[1].Title, told[1].Description });
    }

    [Fact]
    public void PurchaseRepliesBecomePurchasesAndErrorsNeverDo()
    {
        var native = new NativeReplies();
        var store = new iOSAppPurchase(native);
        PurchaseInformation bought = null;
        store.OnItemPurchased += info => bought = info;

        native.Purchase("Error:declined");
        // An error reply with no error handler attached neither throws nor turns into a purchase.
        Assert.Null(bought);

        string error = null;
        store.OnItemPurchasingError += message => error = message;
        native.Purchase("Error:declined");
        Assert.Equal("declined", error);
        Assert.Null(bought);

        native.Purchase("a.money100:key1");
        Assert.Equal(("a.money100", "key1"), (bought.ItemId, bought.PurchaseKey));
        native.Purchase("a.money300");
        // A reply with no key gives an empty key, not null.
        Assert.Equal(("a.money300", ""), (bought.ItemId, bought.PurchaseKey));
    }
}
