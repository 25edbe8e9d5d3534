/*
 * Operator and pet bag screen: a two-page view with scroll lists of operator slots and pet slots,
 * plus detail pages for a single operator or pet. OpenBag and OpenPet open the screen, hide any
 * shown detail page, run the caller's callback and then open a page. While the screen is open,
 * each added operator rebuilds the operator list. Closing hides the operator detail unless the
 * screen is being destroyed, and it ends any selector or deploy mode set in UIOperatorBagDeploy.
 */
using Config;

using System;
using System.Collections.Generic;
using System.Linq;

using Core;

using DG.Tweening;

using GameCode.Data;

using UniRx;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace GameCode.UI
{
    [Serializable]
    public class UIOperatorSlotList : UIListItemPool<UIOperatorSlot> { }

    [Serializable]
    public class UISchoolTrainSlotList : UIListItemPool<UISchoolTrainSlot> { }

    public partial class UIOperator : UIController<UIOperator>
    {
        enum Page
        {
            Operator,
            Pet,
        }

        [SerializeField]
        private Text title;

        [SerializeField]
        private ScrollView operatorScroll;
        [SerializeField]
        private ScrollView petScroll;
        /// <summary>
        /// Every operator slot passed to OnFillOperatorItem; lookups, model clearing and per-frame
        /// updates walk this set.
        /// </summary>
        private HashSet<UIOperatorSlot> _slots;
        [SerializeField]
        private UITogglePage page;
        [SerializeField]
        private Button close;
        [SerializeField]
        private Button deploy;

        [SerializeField]
        public UIOperatorDetailPage detailPage;
        [SerializeField]
        public UIPetDetailPage petDetail;
        [SerializeField]
        private GameObject noPetLabel;

        private CanvasScaler _canvasScaler;

        /// <summary>
        /// Operator configs in display order for the current mode; indexes from the scroll view and
        /// FocusOnOperator refer to this list.
        /// </summary>
        List<ConfigOperator.Data> _sortedOperators;
        List<PetData> _sortedPets;
        /// <summary>
        /// True while the bag itself is visible; OnLeave sets it false when a detail page opens,
        /// which stops per-frame slot updates.
        /// </summary>
        private bool IsShown
        {
            get;
            set;
        }

        protected override void OnAwake()
        {
            page.Init<Page>(this);

            _sortedPets = new List<PetData>(32);
            _sortedOperators = new List<ConfigOperator.Data>(128);
            _slots = new HashSet<UIOperatorSlot>();

            operatorScroll.onItemRender.AddListener(OnFillOperatorItem);
            petScroll.onItemRender.AddListener(OnFillPetItem);

            _canvasScaler = GetComponentInChildren<CanvasScaler>();

            close.onClick.AddListener(OnClickClose);
            deploy.onClick.AddListener(OnClickDeploy);
        }

        void OnClickDeploy()
        {
            UIHotelManage.OpenBuild();
            Close();
        }

        void OnClickClose()
        {
            Close();
        }

        protected override void OnOpen()
        {
            // Canvas matching is set to 0 for the bag; detail pages switch to
            // GetCorrectedMatchRatio, and OnBackTo restores 0.
            SetCanvasScaler(0);
            // The subscription is added to closeDisposable, so it is tied to this opening and is
            // made again on the next open.
            PlayerData.Data.Operators.ObserveAdd().Subscribe(OnAddOperator).AddTo(closeDisposable);
            IsShown = true;
            // The pet tab's toggle is shown only when the pet feature is enabled.
            page.Find(Page.Pet.ToString()).toggle.gameObject.SetActive(ClassSingleton<FeatureManager>.instance.IsPetEnable());
        }

        private void ResetStatus()
        {
            if (detailPage.IsShown)
            {
                detailPage.Hide();
            }

            if (petDetail.IsShown)
            {
                petDetail.Hide();
            }
        }

        void SetCanvasScaler(float scaler)
        {
            _canvasScaler.matchWidthOrHeight = scaler;
        }

        void OnFillOperatorItem(int index, Transform item)
        {
            var config = _sortedOperators[index];
            var slot = item.GetComponent<UIOperatorSlot>();

            if (!_slots.Contains(slot))
            {
                _slots.Add(slot);
            }

            slot.Owner = this;

            var data = PlayerData.Data.FindOperator(config.id);
            // Operators the player doesn't own are shown as locked config slots; owned ones show
            // their data.
            if (data == null)
            {
                slot.SetLockedOperator(config);
            }
            else
            {
                slot.SetUnlockedOperator(data);
            }
        }

        void OnFillPetItem(int index, Transform item)
        {
            var petData = _sortedPets[index];
            var slot = item.GetComponent<UIPetSlot>();

            slot.UpdateData(petData);
        }

        public ConfigOperator.Data FindOperatorOfType(OperatorUnlockType type)
        {
            foreach (var config in _sortedOperators)
            {
                if (config.unlockType == type)
                {
                    return config;
                }
            }
            return null;
        }

        public UIOperatorSlot FindOperatorSlot(OperatorData data)
        {
            foreach (var item in _slots)
            {
                if (item.Od == data)
                {
                    return item;
                }
            }
            return null;
        }

        public UIPetSlot FindPetSlot(PetData data)
        {
            // Pet slots aren't tracked in a set, so they are searched among the scroll view's
            // children; GetComponentsInChildren without arguments skips inactive ones.
            var slots = petScroll.GetComponentsInChildren<UIPetSlot>();
            foreach (var item in slots)
            {
                if (item.Data == data)
                {
                    return item;
                }
            }
            return null;
        }

        public UIOperatorSlot FindOperatorSlot(ConfigOperator.Data data)
        {
            foreach (var item in _slots)
            {
                if (item.Config == data)
                {
                    return item;
                }
            }
            return null;
        }

        void OnAddOperator(CollectionAddEvent<OperatorData> obj)
        {
            UpdateOperatorBag();
        }

        public void OnOperatorDetailClose(OperatorData data)
        {
            var slot = FindOperatorSlot(data);
            if (slot != null)
            {
                slot.SetUnlockedOperator(data);
            }
        }

        public void OnPetDetailClose(PetData petData)
        {
            // A disposed pet rebuilds the whole pet list; otherwise only its slot is refreshed.
            if (petData.Disposed)
            {
                UpdatePetBag();
            }
            else
            {
                UpdatePetSlot(petData);
            }
        }

        protected override void OnClose(bool destroy)
        {
            if (detailPage.IsShown && !destroy)
            {
                detailPage.Hide();
            }

            IsShown = false;

            // Ends operator-selector and deploy modes, which shows the page tabs again if either
            // was active.
            OnOperatorSelected();
            OnDeployComplete();
        }

        public static void OpenBag(Action<UIOperator> onOpen = null)
        {
            OpenUI(o =>
            {
                o.ResetStatus();
                // The callback runs before the page opens, so any state it sets is in place when
                // the page is entered.
                onOpen?.Invoke(o);
                o.OpenOperatorPage(true);
            });
        }

        public static void OpenPet(Action<UIOperator> onOpen = null)
        {
            OpenUI(o =>
            {
                o.ResetStatus();
                onOpen?.Invoke(o);
                o.OpenPetPage(true);
            });
        }

        public void FocusOnOperator(ConfigOperator.Data op)
        {
            var index = _sortedOperators.IndexOf(op);
            if (index == -1)
            {
                throw new Exception("FocusOnOperator Error");
            }

            var listCount = _sortedOperators.Count;
            // This reduces to 1 - index/count: index 4 of 10 scrolls to 0.6, and index 0 scrolls
            // to the top; a config not in the list throws.
            operatorScroll.verticalNormalizedPosition = 1 - (index / 2f) / (listCount / 2.0f);
            operatorScroll.RefreshList();
        }

        public void FocusOnPet(PetData petData)
        {
            var index = _sortedPets.IndexOf(petData);
            if (index == -1)
            {
                throw new Exception("FocusOnPet Error");
            }

            var listCount = _sortedPets.Count;
            // Same formula as for operators, applied to the sorted pet list.
            petScroll.verticalNormalizedPosition = 1 - (index / 2f) / (listCount / 2.0f);
            petScroll.RefreshList();
        }
    }
}
