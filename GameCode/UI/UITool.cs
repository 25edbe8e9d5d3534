/*
 * Gathers the extension and helper methods the UI shares: a per-frame number roll, async sprite
 * loading into Images, money and number formatting through a symbol-less en-US culture, localized
 * text written into Text fields, toasts through UIMain, the ad and purchase flows with their
 * toasts and loading screen, cost-state subscriptions, opening the room UIs and coin or gem
 * collect effects. Most setters are fire-and-forget: the Image or Text changes later, when the
 * asset or localized string finishes loading, and a caller that needs the result passes a
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Config;
using Core;
using GameCode.Data;
using SDK;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using Utility = Core.Utility;

namespace GameCode.UI
{
    public static class UITool
    {
        /// <summary>
        /// Moves from toward to at a constant speed of (to - from) / time per second and emits each
        /// frame's value; going from 0 to 100 over 1 second at 50 frames per second adds 2 per
        /// frame and ends on exactly 100.
        /// </summary>
        static IEnumerator NumberRolling(IObserver<float> observer, float from, float to, float time)
        {
            if (from == to)
            {
                // Equal ends give no values at all.
                yield break;
            }

            var delta = to - from;
            var adder = delta / time;

            while (from != to)
            {
                var t = from + adder * Time.deltaTime;
                // Clamping in the direction of travel makes the last step land exactly on to,
                // which is what ends the loop.
                from = adder > 0 ? Mathf.Min(to, t) : Mathf.Max(to, t);
                observer.OnNext(from);
                yield return null;
            }

            observer.OnCompleted();
        }

        public static IObservable<float> RollNumber(this float from, float to, float time = 1f)
        {
            // The coroutine starts only when the observable is subscribed, and each subscription
            // rolls on its own.
            return Observable.FromCoroutine<float>(observer => NumberRolling(observer, from, to, time));
        }

        public static void SetAlpha(this Image image, float alpha)
        {
            var color = image.color;
            color.a = alpha;
            image.color = color;
        }

        public static void SetImageSprite(this Image image, string path, bool nativeSize = false)
        {
            // The sprite is assigned when the load completes, not when this returns, and the
            // native-size resize waits for it.
            AssetManager.instance.GetAsync<Sprite>(path, sprite =>
            {
                {
                    image.sprite = sprite;
                    if (nativeSize)
                    {
                        image.SetNativeSize();
                    }
                }
            });
        }

        public static void SetImageSprite(this Image image, string path, Action<Sprite> onComplete)
        {
            AssetManager.instance.GetAsync<Sprite>(path, sprite =>
            {
                image.sprite = sprite;
                onComplete?.Invoke(sprite);
            });
        }

        public static void SetHotelIconImage(this Image image, int hotelId)
        {
            image.SetImageSprite(AssetHelper.HotelIcon(hotelId));
        }

        public static void SetRoomItemIconImage(this Image image, ItemType type, bool nativeSize = false)
        {
            image.SetRoomItemIconImage((int) type, nativeSize);
        }

        public static void SetRoomItemIconImage(this Image image, int type, bool nativeSize = false)
        {
            image.SetImageSprite(AssetHelper.RoomItemIcon(type), nativeSize);
        }

        public static void SetRoomIconImage(this Image image, RoomType roomType, bool color = true)
        {
            image.SetImageSprite(AssetHelper.RoomIcon(roomType, color));
        }

        public static void SetRoomIconImage(this Image image, ConfigRoom.Data config, bool color = true)
        {
            image.SetRoomIconImage(config.roomType, config.level, color);
        }

        public static void SetRoomIconImage(this Image image, RoomType rt, RoomLevel rl, bool color = true)
        {
            string path;

            // Guest room icons depend only on the level; other rooms depend on the type and the
            // colour flag.
            if (rt == RoomType.GuestRoom)
            {
                path = AssetHelper.GuestRoomIcon((int) rl);
            }
            else
            {
                path = AssetHelper.RoomIcon(rt, color);
            }

            image.SetImageSprite(path);
        }

        public static void SetEmployeeIconImage(this Image image, JobType jobType)
        {
            image.SetImageSprite(AssetHelper.EmployeeIcon(jobType));
        }

        public static void SetToggle(this Toggle toggle, bool value, bool force = true)
        {
            // A Toggle fires onValueChanged only when isOn actually changes, so a forced call with
            // the same value invokes the listeners directly; either way they run exactly once.
            if (force)
            {
                if (toggle.isOn == value)
                {
                    toggle.onValueChanged.Invoke(value);
                }
                else
                {
                    toggle.isOn = value;
                }

                return;
            }

            // Without force, listeners run only if the value changes.
            if (toggle.isOn != value)
            {
                toggle.isOn = value;
            }
        }

        public static string ToCurrencyStringK(this double value)
        {
            // From 10000 on, the value is shown in thousands: 12500 becomes "12.50k", while 9999
            // stays "9,999.00".
            if (value >= 10000)
            {
                return (value / 1000).ToCurrencyString() + "k";
            }

            return value.ToCurrencyString();
        }

        public static string ToCurrencyString(this double value, string format = "C")
        {
            return value.ToString(format, CultureInfo);
        }

        public static string ToCurrencyString(this float value, string format = "C")
        {
            return ((double) value).ToCurrencyString(format);
        }

        public static string ToCurrencyStringC0(this float value)
        {
            // C0 rounds to whole units with group separators, so 1234.6 shows as "1,235".
            return value.ToCurrencyString("C0");
        }

        public static string ToGemString(this float value)
        {
            // f0 rounds without group separators, so 1234.6 shows as "1235".
            return value.ToString("f0");
        }

        /// <summary>
        /// The number format replaces the culture's own and leaves an empty currency symbol, so "C"
        /// gives just the digits; negative pattern 2 puts the minus sign right before them, so -5
        /// becomes "-5.00".
        /// </summary>
        private static readonly CultureInfo CultureInfo = new CultureInfo("en-US", false)
        {
            NumberFormat = new NumberFormatInfo
            {
                CurrencySymbol = string.Empty,
                CurrencyNegativePattern = 2
            }
        };

        /// <summary>
        /// Coins use whole-unit currency text, gems use plain whole numbers, and every other type
        /// uses the float's default text.
        /// </summary>
        public static string ToString(this PlayerItemType rt, float value)
        {
            switch (rt)
            {
                case PlayerItemType.Coin:
                    return value.ToCurrencyStringC0();
                case PlayerItemType.Gems:
                    return value.ToGemString();
                default:
                    return value.ToString();
            }
        }

        public static void SetPrice(GameObject go, PlayerItem rd)
        {
            // The amount text follows the item type's formatting, so 1500 coins shows "1,500".
            SetPrice(go, rd.type, rd.type.ToString(rd.num));
        }

        public static void SetPrice(this GameObject go, PlayerItemType rt, float value)
        {
            SetPrice(go, rt, rt.ToString(value));
        }

        public static void SetPrice(GameObject go, PlayerItemType rt, string value)
        {
            // The price object must carry a UIStateHelper with a state named after the item type,
            // and a TextMeshProUGUI child that receives the amount.
            go.GetComponent<UIStateHelper>().SetState(rt.ToString());
            go.GetComponentInChildren<TextMeshProUGUI>().text = value;
        }

        // ReSharper disable once IdentifierTypo
        public static IDisposable SetCostButton(GameObject go, PlayerItemType rt, float value)
        {
            // The button needs a child named Price; the returned subscription keeps its Ok/No
            // state in step with the player's balance and must be disposed by the caller.
            SetPrice(go.transform.Find("Price").gameObject, rt, value);
            return rt.SubscribeToCost(go, value);
        }

        public static string ToPowerString(this int value)
        {
            return value.ToString();
        }

        public static string ToPercentString(this float value, bool mul = true)
        {
            if (!mul)
            {
                return Mathf.FloorToInt(value).ToString() + "%";
            }

            // Values are floored, so 0.257 gives "25%", and with mul false 25.7 gives "25%".
            return Mathf.FloorToInt(value * 100).ToString() + "%";
        }

        public static string ToTimeString(this float time)
        {
            return time.ToString("f1");
        }

        public static AsyncOperationHandle<string> GetLocalizedText(string table, string key)
        {
            // Returns the asynchronous handle from the Localization string database; the text is
            // ready only when the handle completes.
            return LocalizationSettings.StringDatabase.GetLocalizedStringAsync(table, key);
        }

        public static void GetLocalizedText(string table, string key, Action<string> action)
        {
            GetLocalizedText(table, key).OnSuccess<string>(action);
        }

        public static AsyncOperationHandle<string> SetLocalizedString(this Text target, string file, string key, Func<string, string> onComplete = null)
        {
            // A missing table or key leaves the text as it is and returns a default handle.
            if (file == null || key == null)
            {
                return default;
            }
            
            // Cleared first so stale text isn't shown while the lookup runs; if onComplete throws,
            // the text stays empty.
            target.text = string.Empty;
            
            return GetLocalizedText(file, key).OnSuccess(result =>
            {
                try
                {
                    result = onComplete == null ? result : onComplete(result);
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch
                {
                    return;
                }

                target.text = result;    
            });
        }

        public static void SetLocalizedString(this Text target, LocalizedString ls, Func<string, string> onComplete = null)
        {
            // Unlike the table-and-key overload, a throwing formatter here is logged and the text
            // shows "?".
            target.text = string.Empty;
            ls.GetLocalizedString().OnSuccess<string>(text =>
            {
                if (onComplete == null)
                {
                    target.text = text;
                }
                else
                {
                    string result;
                    
                    try
                    {
                        result = onComplete(text);
                    }
                    catch (Exception e)
                    {
                        Core.Utility.Error(e, nameof(SetLocalizedString));
                        result = "?";
                    }

                    target.text = result;
                }
            });
        }

        public static void GetRoomName(RoomType rt, RoomLevel rl, Action<string> onName)
        {
            // Guest rooms are named by level from the UIRoom table and other rooms by numeric
            // type, so type 3 looks up "RoomTypeName/3".
            if (rt == RoomType.GuestRoom)
            {
                GetLocalizedText("UIRoom", rl.ToString()).OnSuccess<string>(n => { onName?.Invoke(n); });
            }
            else
            {
                GetLocalizedText("UIString", "RoomTypeName/" + (int) rt).OnSuccess<string>(n => { onName?.Invoke(n); });
            }
        }
        
        public static void SetRoomNameOfLevel(this Text text, RoomLevel level)
        {
            text.SetLocalizedString("UIRoom", level.ToString());
        }

        public static void SetRoomName(this Text text, RoomData room)
        {
            // Guest room 12 with config name Suite reads "No. 12 Suite", or "12 Suite" when the
            // No. entry is blank.
            if (room.IsGuestRoom)
            {
                // 通过本地化表格获取 No. 字样，拼接后显示
                text.SetLocalizedString("UIString", "No.", no => string.IsNullOrWhiteSpace(no) ? 
                    (room.RoomNumber + " " + room.Config.name) : (no + " " + room.RoomNumber + " " + room.Config.name)); 
            }
            else
            {
                text.text = room.Config.name;    
            }
        }

        public static void OnLocalizedText(this LocalizedString ls, Action<string> text)
        {
            ls.GetLocalizedString().OnSuccess(text);
        }

        public static void ShowLocalizedToast(this LocalizedString ls)
        {
            ls.OnLocalizedText(t => ShowToast(t));
        }

        public static void PopProfitHint(RoomType roomType, float profit)
        {
            // A zero profit shows nothing, and the hint only appears while UIMain exists and is
            // open.
            if (profit == 0)
            {
                return;
            }

            var main = UIController<UIMain>.Instance;
            if (main != null && main.IsOpen)
            {
                main.PopMoneyProfit(roomType, profit);
            }
        }

        public static void ShowToastException(HException exception)
        {
            if (exception.showToast)
            {
                ShowToast(exception.Message);
            }
        }

        public static void ShowToast(string message, bool replace = true)
        {
            var main = UIController<UIMain>.Instance;
            // Without a UIMain instance the toast is dropped.
            if (main != null)
            {
                main.ShowToast(message, replace);
            }
        }

        public static void ShowUIStringToast(this String key, bool replace = true)
        {
            ShowLocalizedToast("UIString", key, replace);
        }

        public static void ShowLocalizedToast(string table, string key, bool replace = true,
            Func<string, string> factory = null)
        {
            GetLocalizedText(table, key).OnSuccess<string>(text =>
            {
                if (factory != null)
                {
                    ShowToast(factory(text), replace);
                }
                else
                {
                    ShowToast(text, replace);
                }
            });
        }

        public static string GetGainString(float value, GainType type)
        {
            // Money kinds show as currency with two decimals, time kinds with one decimal, power
            // as a truncated integer (2.7 gives "2"), and anything else rounded to a whole number.
            switch (type)
            {
                case GainType.Money:
                case GainType.TicketMoney:
                    return value.ToCurrencyString();
                case GainType.TicketTime:
                case GainType.Time:
                    return value.ToTimeString();
                case GainType.Power:
                    return ((int) value).ToPowerString();
                default:
                    return value.ToString("f0");
            }
        }

        public static bool IsAdReady(string adName)
        {
            AdInfo _;
            return IsAdReady(adName, out _);
        }

        public static bool IsAdReady(string adName, out AdInfo ad)
        {
            // A not-ready ad also shows the AdNotReadyYet toast, so every caller of either
            // overload gets that message.
            if (!AdAdapter.instance.IsAdReady2Show(adName, out ad))
            {
                ShowUIStringToast("AdNotReadyYet");
                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Shows the rewarded ad of the placement; onRewarded runs once, when the provider pays the
        /// reward.
        /// </summary>
        public static void ShowAd(this string adName, Action onRewarded)
        {
            if (!IsAdReady(adName, out var ad)) return;
            // The callback is stored on the AdInfo from the ready check before the ad is shown.
            ad.onReward = onRewarded;
            AdAdapter.instance.ShowAd(adName);
        }

        public static bool EnoughCost(this PlayerItemType rt, float value)
        {
            try
            {
                // An HException from the check is logged as a warning, toasted if its showToast
                // flag is set, and turned into false.
                return DataHelper.EnoughCost(rt, value, true);
            }
            catch (HException e)
            {
                Utility.Warning(e);
                ShowToastException(e);
                return false;
            }
        }

        public static bool EnoughGems(float value)
        {
            return EnoughCost(PlayerItemType.Gems, value);
        }

        public static ReactiveSecond SubscribeCountdown(this Text text, float time, ReactiveSecond rs,
            Action onComplete = null)
        {
            // Any earlier countdown passed in is destroyed first, so callers keep the returned
            // ReactiveSecond and pass it back on the next call.
            rs?.Destroy();
            rs = new ReactiveSecond(time);
            rs.second.Subscribe(s => { text.text = Tools.SecondsToHMS(s); });
            rs.StartCoroutine(onComplete);
            return rs;
        }

        public static IDisposable SubscribeToCost(this PlayerItemType rt, GameObject item, float cost)
        {
            return rt.Subscribe(() =>
            {
                // Re-evaluated each time the subscription fires; a UIStateHelper and a StateMaster
                // on the item, where present, both get the same Ok or No state.
                var ok = DataHelper.EnoughCost(rt, cost, false);
                // 钻石的购基于满足不满足激活不同的UI，所以需要不受影响地独立管理状态
                var stateHelper = item.GetComponent<UIStateHelper>();
                if (stateHelper)
                {
                    stateHelper.SetState(ok ? "Ok" : "No");
                }

                var stateMaster = item.GetComponent<StateMaster>();
                if (stateMaster)
                {
                    stateMaster.SetState(ok ? "Ok" : "No");
                }
            });
        }

        public static Task<bool> StartPurchase(PurchaseProduct product)
        {
            // The property pattern also rejects a null product; this path and a null task from
            // PurchasingManager both return null rather than a task.
            if (product is not {IsValid: true})
            {
                ShowUIStringToast("Store/PurchaseUnavailable");
                return null;
            }

            UILoading.Show(product);

            var task = PurchasingManager.instance.StartPurchase(product);
            
            if (task == null)
            {
                return null;
            }

            return task.ContinueWithOnMT(purchase =>
            {
                // Success needs both IsSuccess on the task and a true result; anything else shows
                // the failure toast.
                if (purchase.IsSuccess() && purchase.Result)
                {
                    ShowUIStringToast("Store/PurchaseSuccess");
                }
                else
                {
                    ShowUIStringToast("Store/PurchaseFailed");
                }

                // 无论成败和合法性，都需关闭加载界面
                UILoading.Hide(product);
            });
        }

        public static Task<bool> StartPurchaseWithSuccess(PurchaseProduct product, Action action)
        {
            return StartPurchase(product).ContinueWithOnMT(task =>
            {
                // The action runs only when the purchase task reports true.
                if (task.IsTrue())
                {
                    action?.Invoke();
                }
            });
        }
        
        public static bool TryPurchase()
        {
            // Only the purchaser's initialization is checked; before it, the Store/Closed toast is
            // shown and false returned.
            if (!PurchasingManager.instance.Initialized)
            {
                ShowUIStringToast("Store/Closed");
                return false;
            }

            return true;
        }

        public static void OpenUIRoomWithService(this Room room, Action<UIRoom> onComplete = null)
        {
            OpenUIRoom(room, uiRoom =>
            {
                // 直接打开到服务页
                uiRoom.OpenServicePage();
                onComplete?.Invoke(uiRoom);
            });
        }

        public static void OpenUIRoom(Room room, Action<UIRoom> onComplete = null)
        {
            // afterOpen binds the room into the opened controller before onComplete, so the
            // callback sees a UIRoom already showing that room.
            var data = new UIOpenData
            {
                afterOpen = (info) =>
                {
                    var uiRoom = (UIRoom) info.controller;
                    uiRoom.AsRoom(room);
                    onComplete?.Invoke(uiRoom);
                }
            };

            // Guest rooms open UIBedroom, power rooms UIPowerRoom and every other type the general
            // UIRoom; each is cast to UIRoom in afterOpen.
            switch (room.RoomType)
            {
                case RoomType.GuestRoom:
                    data.name = "UIBedroom";
                    UIManager.instance.OpenUI(data);
                    break;
                case RoomType.PowerRoom:
                    data.name = "UIPowerRoom";
                    UIManager.instance.OpenUI(data);
                    break;
                default:
                    data.name = "UIRoom";
                    UIManager.instance.OpenUI(data);
                    break;
            }
        }

        public static void UIMainOnlyAction(Action action, object target = null)
        {
            UIManager.instance.InvokeOnly("UIMain", action, target);
        }

        public static ImageExploder PlayExplode(string imageName, Vector2 startPos, Vector2 endPos)
        {
            // The effect comes from the pool under explode_01, is pointed at the named image and
            // path, and plays the gold sound each time.
            var go = PoolManager.instance.SpawnGameObject("explode_01");
            var exploder = go.GetComponent<ImageExploder>();
            exploder.Name = imageName;
            exploder.Explode(startPos, endPos);
            SoundManager.instance.PlaySfx("Sfx_Gold");
            return exploder;
        }

        public static void CoinCollectFx(Vector2 startPos, UIPocket pocket)
        {
            pocket.StartCollectCoin();
            var exploder = PlayExplode("coin", startPos, pocket.GetCoinPos);
            var disposer = new UniRxDisposer();

            // The subscription disposes itself on the first contact, so the pocket is told only
            // once that the coin arrived.
            disposer.disposable = exploder.OnFirstContact.Subscribe(_ =>
            {
                disposer.Dispose();
                pocket.CoinCollected();
            });
        }

        public static void GemsCollectFx(Vector2 startPos, UIPocket pocket)
        {
            pocket.StartCollectGems();
            var exploder = PlayExplode("gems", startPos, pocket.GetGemsPos);
            var disposer = new UniRxDisposer();

            // This follows the same one-shot pattern as the coin effect, ending in GemsCollected.
            disposer.disposable = exploder.OnFirstContact.Subscribe(_ =>
            {
                disposer.Dispose();
                pocket.GemsCollected();
            });
        }
    }
}
