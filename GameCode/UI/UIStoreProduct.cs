/*
 * Displays one store product and handles its purchase button. SetProduct must run before
 * UpdateItem or a click, because every Config access reads the stored product. Items priced in
 * gems are bought directly through DataHelper. Other items go through the purchase flow, and on
 * success UIStore is told and, for gem packs, plays a collect effect.
 */
using Config;
using GameCode;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIStoreProduct : MonoBehaviour
    {
        public Text amount;

        public Image icon;

        public Button buyButton;

        public GameObject price;

        public GameObject bonus;


        private PurchaseProduct Product { get; set; }

        private Config.ConfigStore.Data Config => Product.Config;

        private void Awake()
        {
            buyButton.onClick.AddListener(OnClickBuy);
        }


        /// <summary>
        /// Gem-priced items show the configured price; other items show the localized price string
        /// of the product.
        /// </summary>
        public void SetProduct(PurchaseProduct product)
        {
            Product = product;

            if (Config.UseGems)
            {
                UITool.SetPrice(price, PlayerItemType.Gems, Config.price);
            }
            else
            {
                UITool.SetPrice(price, PlayerItemType.Dollar, product.GetLocalizedPrice());
            }
        }


        /// <summary>
        /// Only gem packs can show the bonus badge, and only when hasBonus is true; pet food and
        /// pets take their icon from the bag-item or pet config. Other types keep their current
        /// icon.
        /// </summary>
        public void UpdateItem(bool hasBonus)
        {

            if (Config.itemType == StoreItemType.Gems)
            {
                UITool.SetImageSprite(icon, AssetHelper.StoreGemsIcon(Config.id));
                Core.Utility.SetActiveIf(bonus, hasBonus);
            }
            else
            {
                Core.Utility.SetActiveIf(bonus, false);
            }

            if (Config.itemType == StoreItemType.PetFood)
            {
                UITool.SetImageSprite(
                    icon,
                    AssetHelper.PetFood(global::Config.ConfigBagItem.FindOfId(Config.itemId).res));
            }

            if (Config.itemType == StoreItemType.Pet)
            {
                UITool.SetImageSprite(
                    icon,
                    AssetHelper.Pet(global::Config.ConfigPet.FindOfId(Config.itemId).path));
            }

            amount.text = Config.name;
        }



        private void OnClickBuy()
        {
            if (Config.UseGems)
            {
                DataHelper.GemsBuy(Config);
                return;
            }

            if (Config.itemType == StoreItemType.Gems)
            {
                // A gem pack carries the bonus only if no gem pack has been bought before.
                Product.hasBonus = !Data.PurchaseData.HasPurchased(StoreItemType.Gems);
            }

            UITool.StartPurchaseWithSuccess(
                Product,
                () =>
                {
                    UIStore.Instance.OnPurchaseSuccess(Product);
                    if (Config.itemType == StoreItemType.Gems)
                    {
                        // Plays the effect from this button's position.
                        UIStore.Instance.GemsCollectFx(transform.position);
                    }
                });
        }
    }
}
