/*
 * Tests the store, rewarded ads, hotel switching and an SDK event. It presses the screens' buttons
 * and feeds the SDK's payment delegate the callbacks its native side would send. Helpers fill
 * placeholder prefabs with the children and components the screens look up, publish the product
 * list with prices in cents, and report orders as paid. Nothing is paid until Pay is called, which
 * lets each test separate the request from the grant. Hotel switches run only up to the new
 * hotel's save data, where the loading chain is stopped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Config;
using GameCode;
using GameCode.Data;
using GameCode.UI;
using Newtonsoft.Json;
using SDK;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using Zaldetro.Api;

namespace Game.Tests
{
    /// <summary>Jobs 24–26 and 35: the store, rewarded ads, switching hotels, the SDK's sign-in reward and events.</summary>
    public class StoreTests
    {
        /// <summary>A reward slot as the prefabs have it: a "Num" text and an "Icon" image.</summary>
        private static Transform Slot(Transform slot)
        {
            Prefabs.Child(slot, "Num", typeof(TextMeshProUGUI));
            Prefabs.Child(slot, "Icon", typeof(Image));
            // Returned so the call can be used inline, as in the array of slots built for
            // UIFirstCharge.
            return slot;
        }

        /// <summary>The SDK's product list as its native side delivers it: every store product that is paid in money.</summary>
        private static void SdkProducts() => ZaldetroPaymentDelegate.Callback(ZaldetroPaymentDelegate.FLAG_PRODUCT_LIST, 0,
            JsonConvert.SerializeObject(ConfigStore.FindAll().Where(c => !c.UseGems)
                .Select(c => new ZaldetroPaymentInfo { item = c.storeId, price = ((int)(c.price * 100)).ToString() })));

        /// <summary>The test's own call: the payment service reports the order of this product paid.</summary>
        private static void Pay(string storeId) => ZaldetroPaymentDelegate.Callback((int)ZaldetroConstants.PaymentEvent.PAYMENT_SUCCESS, 0,
            JsonConvert.SerializeObject(new ZaldetroOrderInfo { orderId = "order-" + storeId, item = storeId }));

        /// <summary>The store's prefab: its tile template filled as the prefab has it.</summary>
        private static void StorePrefab()
        {
            var tile = Prefabs.Placeholder<UIStoreProduct>();
            Prefabs.Part<UIStateHelper>(tile.price);
            Prefabs.Child(tile.price.transform, "Text", typeof(TextMeshProUGUI));
            // The filled tile becomes the products view's item template, so every product the
            // store lists is a copy of it.
            Prefabs.Screen<UIStore>(typeof(Canvas)).productsView.itemTemplate = tile.gameObject;
            Prefabs.Screen<UILoading>(typeof(Canvas));
        }

        /// <summary>
        /// The tiles in the products view's child order; the tests take [0] as the product paid as
        /// hotel.gems.100.
        /// </summary>
        private static UIStoreProduct[] StoreTiles() => UIStore.Instance.productsView.GetComponentsInChildren<UIStoreProduct>();

        /// <summary>Runs the loading chain that a hotel switch starts up to the new hotel's save data (the next stage loads the hotel scene).</summary>
        private static void RunSwitchToSaveData()
        {
            // Set by the TaskDone handler and read by the RunUntil predicate on each frame.
            var loaded = false;
            GameLoading watched = null;
            Assert.True(Player.RunUntil(() =>
            {
                // The handler is attached once to each GameLoading instance seen, so an instance
                // created by the switch is watched too and none gets it twice.
                if (GameLoading.instance && watched != GameLoading.instance)
                {
                    watched = GameLoading.instance;
                    watched.TaskDone += task =>
                    {
                        if (task.taskName != "LoadMapData") return;
                        loaded = true;
                        // Idle stops the chain right after LoadMapData, as TestGame.Load does
                        // without run, so the new hotel's data is loaded but its scene is not.
                        watched.Status = LoadingStatus.Idle;
                    };
                }
                return loaded;
            }, 5000));
        }

        /// <summary>The hotel selector as UIMain's button opens it, its row template filled as the prefab has it.</summary>
        private static UISelectHotelItem OpenSelectorRow(TestGame game, int hotelId)
        {
            // With the scene handle kept, the current hotel counts as loaded, so a switch started
            // from the row saves it and tears it down.
            game.KeepHotelScene();
            var row = Prefabs.Screen<UIHotelSelector>(typeof(Canvas)).itemPool.prefab;
            Prefabs.Part<UIStateHelper>(row.gameObject);
            // The unlock price gets a Button, which the locked-hotel test presses to pay for the
            // map.
            row.unlockPrice.gameObject.AddComponent<Button>();
            Prefabs.Screen<UILoading>(typeof(Canvas));
            UIHotelSelector selector = null;
            // OpenUI hands the screen to the callback; the two frames let it open and fill its row
            // pool.
            UIController<UIHotelSelector>.OpenUI(s => selector = s);
            game.Frames(2);
            // Single fails the test unless the pool holds exactly one row for the hotel.
            return selector.itemPool.pool.UsingItems.Single(i => i.Config.id == hotelId);
        }

        [Fact]
        public void Job24_a_store_purchase_is_unpaid_until_the_payment_succeeds_and_then_granted_once()
        {
            using var game = TestGame.Start(run: true);
            SdkProducts();
            StorePrefab();
            UIStore.OpenStore();
            game.Frames(2);
            var gemsPack = StoreTiles()[0];

            // This first press is never paid, so it must grant nothing and record no purchase.
            gemsPack.buyButton.onClick.Invoke();
            game.Frames(3);
            Assert.Equal(0u, PlayerData.Data.TotalGems);
            Assert.False(PurchaseData.HasPurchased("hotel.gems.100"));

            gemsPack.buyButton.onClick.Invoke();
            // Pay comes after the second press and names the same product; the grant lands in the
            // frames that follow.
            Pay("hotel.gems.100");
            game.Frames(3);
            Assert.Equal(200u, PlayerData.Data.TotalGems); // 100 gems, doubled on the first gem purchase
            // A single record with times 1 after two presses: the unpaid attempt left nothing, and
            // the paid one counts once.
            Assert.Equal(1, PurchaseData.Collection.Single().times);
        }

        [Fact]
        public void Job24_gem_priced_items_are_refused_without_enough_gems_and_paid_in_gems()
        {
            using var game = TestGame.Start(run: true);
            PlayerData.Data.SaveTutorial("Guide_Pet"); // the store lists pet items once pets are open
            SdkProducts();
            StorePrefab();
            UIStore.OpenStore();
            game.Frames(2);
            var petFood = StoreTiles().Single(t => t.amount.text == "Pet Snacks"); // 3 snacks for 10 gems

            // With no gems the press is refused at once, so the check needs no frames.
            petFood.buyButton.onClick.Invoke();
            Assert.Null(PlayerData.Data.FindItem(30001));

            // 15 gems for an item of 10: the 5 left at the end show that exactly the price was
            // taken.
            PlayerData.Data.AddGems(15);
            petFood.buyButton.onClick.Invoke();
            game.Frames(2);
            Assert.Equal(3, PlayerData.Data.FindItem(30001).quantity.Value);
            Assert.Equal(5u, PlayerData.Data.GetGems);
        }

        [Fact]
        public void Job24_the_first_charge_gift_is_claimed_once_after_a_purchase_made_from_its_window()
        {
            using var game = TestGame.Start(run: true);
            SdkProducts();
            StorePrefab();
            var prefab = Prefabs.Screen<UIFirstCharge>(typeof(Canvas), typeof(UIStateHelper));
            // Both reward slots get the Num and Icon children that the prefab's slots have.
            prefab.items = new[] { Slot(new GameObject("Item0").transform), Slot(new GameObject("Item1").transform) };
            UIFirstCharge window = null;
            UIController<UIFirstCharge>.OpenUI(w => window = w);
            game.Frames(2);
            // A claim before any purchase gives nothing.
            window.buttonReceive.onClick.Invoke();
            Assert.Equal(0u, PlayerData.Data.GetGems);

            // buttonJump leads on to the store, so the purchase below is made from this window.
            window.buttonJump.onClick.Invoke();
            game.Frames(2);
            StoreTiles()[0].buyButton.onClick.Invoke();
            Pay("hotel.gems.100");
            game.Frames(2);
            UIController<UIStore>.CloseUI();
            game.Frames(30);
            window.buttonReceive.onClick.Invoke();
            // The second press must add nothing: the gem total counts the gift only once.
            window.buttonReceive.onClick.Invoke();
            Assert.Equal(400u, PlayerData.Data.GetGems); // 2 x 100 bought, 200 the gift
            Assert.NotNull(PlayerData.Data.FindOperator(2));
            Assert.Equal(QuestStatus.End, PlayerData.Data.GetAchievementStatus(AchievementType.FirstCharge));
        }

        [Fact]
        public void Job24_the_time_package_is_offered_until_its_end_and_once_bought_grants_its_items()
        {
            using var game = TestGame.Start(run: true);
            SdkProducts();
            var prefab = Prefabs.Screen<UITimePackage>(typeof(Canvas));
            prefab.imageTime.timeSprites = new Sprite[10];
            Slot(prefab.itemPool.prefab);
            Prefabs.Screen<UILoading>(typeof(Canvas));
            // The remote config's offer: the pack, ending in an hour.
            TimePackageManager.instance.SetId("hotel.timepack.1");
            // The end time is written as text in the yyyy-MM-dd HH:mm:ss format, one hour after
            // the server time, so the offer is still valid when the window opens.
            TimePackageManager.instance.SetEndTime(GameCode.Game.GetServerDateTime().AddHours(1).ToString("yyyy-MM-dd HH:mm:ss"));
            UITimePackage window = null;
            UIController<UITimePackage>.OpenUI(w => window = w);
            game.Frames(2);
            // Recorded before the purchase, so the check after it sees only the pack's coins.
            var coins = HotelData.Data.GetCoin;

            window.buyButton.onClick.Invoke();
            Pay("hotel.timepack.1");
            game.Frames(2);
            Assert.Equal(300u, PlayerData.Data.GetGems);
            Assert.Equal(coins + 50000, HotelData.Data.GetCoin);
            // Once bought, the offer is spent: the manager reports it as not valid and the window
            // has closed.
            Assert.False(TimePackageManager.instance.IsValid);
            Assert.False(UIController<UITimePackage>.IsUIOpen);
        }

        [Fact]
        public void Job24_restoring_purchases_after_an_unpaid_purchase_grants_an_order_paid_earlier_once()
        {
            using var game = TestGame.Start(run: true);
            SdkProducts();
            StorePrefab();
            UIStore.OpenStore();
            game.Frames(2);
            StoreTiles()[0].buyButton.onClick.Invoke(); // answered unpaid
            game.Frames(3);
            var restored = false;
            // As UISetting's restore button (iOS only) calls it; the answer comes once the missed order is granted.
            PurchasingManager.instance.RestorePurchases(ok => restored = ok && PlayerData.Data.FindOperator(3) != null);
            // The missed order arrives as the SDK's FLAG_MISS_ORDER callback, for a product other
            // than the one tapped.
            ZaldetroPaymentDelegate.Callback(ZaldetroPaymentDelegate.FLAG_MISS_ORDER, 0,
                JsonConvert.SerializeObject(new ZaldetroOrderInfo { orderId = "order-1", item = "hotel.manager.3" }));
            game.Frames(2);
            Assert.True(restored);
            // One record in all: the missed order is granted once, and the unpaid gem pack left
            // none.
            Assert.Equal(1, PurchaseData.Collection.Single().times);
        }

        [Fact]
        public void Job25_a_rewarded_ad_pays_its_reward_once_and_nothing_when_no_ad_is_ready()
        {
            using var game = TestGame.Start();
            var paid = 0;
            "boostx2".ShowAd(() => paid++); // the program's provider, ZaldetroAd: no ad is ready off Android
            Assert.Equal(0, paid);

            // DummyAd gives the adapter a ready ad, so ShowAd plays it and pays through the
            // callback.
            AdAdapter.instance.Init(new DummyAd());
            UITool.ShowAd("boostx2", () => paid++);
            // The ad for the same placement is fetched so that its reward can be reported a second
            // time; paid staying at 1 shows that a repeated report pays nothing.
            AdAdapter.instance.IsAdReady2Show("boostx2", out var ad);
            AdAdapter.instance.OnAdReward(ad); // the provider reports the reward again
            game.Frames(2);
            Assert.Equal(1, paid);
        }

        [Fact]
        public void Job26_a_hotel_opened_by_stars_is_started_after_the_current_one_is_saved()
        {
            using var game = TestGame.Start(run: true);
            HotelData.Data.SetStars(3); // the second hotel opens at 3 stars
            // Saved by default, so the coins read next are what hotel 1001 must keep after the
            // switch.
            HotelData.Data.AddMoney(1234);
            var coins = HotelData.Data.GetCoin;
            var row = OpenSelectorRow(game, 1002);
            Assert.True(row.Unlocked);

            // The row's start button begins the switch, and RunSwitchToSaveData stops it at the
            // new hotel's save data.
            row.startHotel.onClick.Invoke();
            RunSwitchToSaveData();
            Assert.Equal(1002, HotelData.HotelId);
            // LastHotelId is the hotel a later start resumes, the same key TestGame.Start sets for
            // its hotelId.
            Assert.Equal(1002, PlayerPrefs.GetInt("LastHotelId"));
            Assert.Equal(3, HotelData.GetStarOfHotel(1001));
            // The hotel left keeps its own stars and coins, read back through HotelData's
            // per-hotel getters.
            Assert.Equal(coins, HotelData.GetMoneyOfHotel(1001));
            Assert.Equal(ConfigHotel.FindOfId(1002).money, HotelData.Data.GetCoin);
            Assert.True(File.Exists(Path.Combine(game.SaveFolder, "Save", "Local", "Hotel_1002", "HotelData.json")));
        }

        [Fact]
        public void Job26_a_locked_hotel_stays_locked_while_its_map_is_unpaid_and_opens_when_paid()
        {
            using var game = TestGame.Start(run: true);
            SdkProducts();
            var row = OpenSelectorRow(game, 1002);
            Assert.False(row.Unlocked); // 0 of 3 stars
            var pay = row.unlockPrice.GetComponent<Button>();

            // Without Pay, pressing the price starts no switch: the current hotel stays 1001.
            pay.onClick.Invoke();
            game.Frames(3);
            Assert.Equal(1001, HotelData.HotelId);

            pay.onClick.Invoke();
            // Once the map is paid, the hotel opens and the switch runs through to 1002's save
            // data.
            Pay("hotel.map.1002");
            RunSwitchToSaveData();
            Assert.True(PurchaseData.HasPurchased("hotel.map.1002"));
            Assert.Equal(1002, HotelData.HotelId);
        }

        [Fact]
        public void Job35_the_sdk_reports_a_hotel_of_five_stars()
        {
            using var game = TestGame.Start(run: true);
            var events = new List<string>();
            Action<string, string, LogType> log = (message, _, _) => events.Add(message);
            Application.logMessageReceived += log;
            // Messages are collected only around SetStars, and the handler is removed in finally
            // so that later logs are not added to this list.
            try { HotelData.Data.SetStars(5); }
            finally { Application.logMessageReceived -= log; }
            // The expected line is the logged form of the Java call, carrying the id of the hotel
            // that reached 5 stars.
            Assert.Contains("[Android] java.lang.Object.finishLevel(1001)", events);
        }
    }
}
