/*
 * Base product wrapper whose store config is looked up lazily by Id; the bonus flag picks a gem
 * multiplier of 2 instead of 1.
 */
using Config;

namespace GameCode
{
    public class PurchaseProduct
    {
        private ConfigStore.Data _config;
        public ConfigStore.Data Config
        {
            get
            {
                // A found config is cached, but a null lookup is repeated on the next access.
                return _config ??= ConfigStore.FindOfStoreId(Id);
            }
            set { _config = value; }
        }
        
        public bool hasBonus;
        private const float BonusValue = 2f;

        public float GetBonus()
        {
            if (!hasBonus) return 1;
            return BonusValue;
        }

        public virtual string Id => string.Empty;
        public virtual bool IsValid => false;
        
        public virtual string GetLocalizedPrice()=> null;
    }
}
