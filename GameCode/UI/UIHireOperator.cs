/*
 * Shows one operator for sale: a store entry supplies the product for pricing and purchase, and
 * the operator config supplies the name, the descriptions and the 3D model. SetProduct starts from
 * a store id, while SetOperator starts from an operator id and finds its store entry; both spawn
 * the model and refresh the labels. The model is updated each frame and unspawned when the panel
 * is disabled, and a successful purchase fires onPurchaseSuccess and closes the panel.
 */
using Config;
using Core;

using UnityEngine;
using UnityEngine.UI;

using UniRx;

namespace GameCode.UI
{
    public class UIHireOperator : UIController<UIHireOperator>
    {
        public Button hireButton;
        public Text operatorName;
        public Text operatorDescription;
        public Text skillDescription;
        public Text cost;
        public UIModel3DOperator operatorModel;

        public SimpleAction onPurchaseSuccess;
        private PurchaseProduct Product { get; set; }
        private ConfigOperator.Data Operator { get; set; }

        protected override void OnAwake()
        {
            // Assigning a new action here drops anything registered on an earlier one, so
            // listeners must attach after awake.
            onPurchaseSuccess = new SimpleAction();

            hireButton.onClick.AddListener(OnClickHire);
        }
        
        public void SetProduct(int storeId)
        {
            Product = ClassSingleton<PurchasingManager>.instance.GetProduct(storeId);
            var store = ConfigStore.FindOfId(storeId);
            Operator = ConfigOperator.FindOfId(store.itemId);
            operatorModel.Instantiate(Operator.path);
            UpdateProductInfo();
        }

        void Update()
        {
            operatorModel.UpdateModel();
        }

        public void SetOperator(int opId)
        {
            var store = ConfigStore.FindOfItemId(opId);
            Product = ClassSingleton<PurchasingManager>.instance.GetProduct(store.id);
            Operator = ConfigOperator.FindOfId(store.itemId);
            operatorModel.Instantiate(Operator.path);
            UpdateProductInfo();
        }

        void OnDisable()
        {
            operatorModel.UnSpawn();
        }

        void UpdateProductInfo()
        {
            operatorName.text = Operator.name;
            operatorDescription.text = Operator.desc;
            skillDescription.text = Operator.Skill1.desc;
            // The price text comes from the purchasing product, not from the config.
            cost.text = Product.GetLocalizedPrice();
        }

        void OnClickHire()
        {
            var purchase = UITool.StartPurchase(Product);
            // If StartPurchase returns null, nothing is scheduled; otherwise the panel closes only
            // when the task succeeded and its result is true, so a failed or declined purchase
            // leaves it open.
            purchase?.ContinueWithOnMT(task =>
            {
                if (task.IsSuccess() && task.Result)
                {
                    onPurchaseSuccess.Call(null);
                    Close();
                }
            });
        }
    }
}
