namespace Config
{
    /// <summary>
    /// Values come from config; Pet and PetFood make an entry use gems.
    /// </summary>
    public enum StoreItemType
    {
        Gems = 1,
        Coin,
        Manager,
        FirstCharge,
        TimePackage,
        Map,
        PetFood,
        Pet,
        /// <summary>
        /// Product kinds named by UnityIapPurchaser only; no config row has them.
        /// </summary>
        Skin,
        Sticker,
        Coupon,
        Bundle,
        Subscription,
    }
}
