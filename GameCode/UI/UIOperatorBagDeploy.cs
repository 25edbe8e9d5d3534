/*
 * Selection modes and list building for the bag screen. Two modes change what the operator list
 * shows and what a click does: selector mode, entered with a predicate, and deploy mode, entered
 * with a room id. Both hide the page tabs and are ended on close or on completion. OnOperatorEnter
 * and OnPetEnter set the title and rebuild the matching list. Slot models are cleared when a
 * detail page opens and restored by OnBackTo, and OnUpdate ticks the detail page and the slots
 * each frame.
 */
using Config;

using Core;

using UnityEngine;
using System.Linq;
using System;

namespace GameCode.UI
{
    using Data;
    using DG.Tweening;

    public partial class UIOperator
    {
        private Func<OperatorData, bool> OperatorSelector { get; set; }
        /// <summary>
        /// Zero means not deploying; any other value is the target room.
        /// </summary>
        public int DeployingRoom { get; private set; }
        public bool IsDeploying
        {
            get { return DeployingRoom != 0; }
        }

        private bool IsOperatorSelector
        {
            get { return OperatorSelector != null; }
        }

        public void AsOperatorSelector(Func<OperatorData, bool> data)
        {
            OperatorSelector = data;
            OpenOperatorPage(true);
            // The page tabs are hidden so the user stays on the operator list while choosing.
            page.SetActive(false);
        }

        void OpenOperatorPage(bool force = true)
        {
            // Without force, the page opens only if page 0 isn't already current.
            if (force || !page.IsPage(0))
            {
                page.OpenPage(Page.Operator.ToString());
            }
        }

        public void OpenPetPage(bool force = true)
        {
            if (force || !page.IsPage(1))
            {
                page.OpenPage(Page.Pet.ToString());
            }
        }

        void OnOperatorSelected()
        {
            if (IsOperatorSelector)
            {
                page.SetActive(true);
                OperatorSelector = null;
            }
        }

        public void AsDeploySelector(int room)
        {
            DeployingRoom = room;
            page.SetActive(false);
        }

        void OnDeployComplete()
        {
            if (IsDeploying)
            {
                page.SetActive(true);
                DeployingRoom = 0;
            }
        }

        public void OnOperatorSelect(OperatorData data)
        {
            if (IsOperatorSelector)
            {
                // The selector returns true to accept the operator, which ends selector mode and
                // shows the tabs; in either case no detail page opens.
                if (OperatorSelector(data))
                {
                    OnOperatorSelected();
                }
                return;
            }

            // In deploy mode, an operator for which IsDeployCooldown returns false gets the
            // DeployInCd toast and nothing else.
            if (IsDeploying && !data.IsDeployCooldown())
            {
                UITool.ShowLocalizedToast("UIOperator", "DeployInCd");
                return;
            }

            // Dummy operators open no detail page.
            if (data.Config.type == OperatorType.Dummy)
            {
                return;
            }

            OpenOperatorDetail(data);
        }

        void UpdateOperatorBag()
        {
            _sortedOperators.Clear();

            // Selector mode lists only trainable owned operators, deploy mode lists only owned
            // operators that can deploy, and otherwise every configured operator is listed, owned
            // or not.
            if (IsOperatorSelector)
            {
                _sortedOperators.AddRange(
                    PlayerData.Data.Operators
                    .Where(o => o.IsTrainable)
                    .Select(o => o.Config)
                    .ToArray()
                );
            }
            else if (IsDeploying)
            {
                _sortedOperators.AddRange(
                    PlayerData.Data.Operators
                        .Where(o => o.CanDeploy())
                        .Select(o => o.Config)
                        .ToArray()
                    );
            }
            else
            {
                _sortedOperators.AddRange(ConfigOperator.FindAll());
            }
            // Owned operators get the key -10000 and unowned ones their id, so owned entries come
            // first. For example, owned id 5 against unowned id 3 gives -10000 - 3 < 0, so the
            // owned one leads. Owned entries tie with each other, and List.Sort is not stable.
            _sortedOperators.Sort((data1, data2) =>
            {
                var o1 = PlayerData.Data.FindOperator(data1.id);
                var o2 = PlayerData.Data.FindOperator(data2.id);

                var p1 = o1 != null ? -10000 : data1.id;
                var p2 = o2 != null ? -10000 : data2.id;


                return p1 - p2;
            });

            operatorScroll.numItems = (uint)_sortedOperators.Count;
        }

        void UpdatePetBag()
        {
            var pets = ListSaveData<PetData>.Collection;

            _sortedPets.Clear();

            // A null collection leaves the list empty, which shows the no-pet label.
            if (pets != null)
            {
                if (IsDeploying)
                {
                    _sortedPets.AddRange(pets.Where(p => p.CanDeploy()));
                }
                else
                {
                    _sortedPets.AddRange(pets);
                }
            }

            petScroll.numItems = (uint)_sortedPets.Count;
            noPetLabel.SetActive(_sortedPets.Count <= 0);
        }

        public void UpdatePetSlot(PetData data)
        {
            var slots = petScroll.GetComponentsInChildren<UIPetSlot>();
            foreach (var item in slots)
            {
                if (item.Data == data)
                {
                    item.UpdateData(null);
                }
            }
        }

        public UIOperatorDetailPage OpenOperatorDetail(OperatorData od)
        {
            // Detail pages use a corrected match ratio, and OnBackTo resets it to 0 on return.
            SetCanvasScaler(GetCorrectedMatchRatio());
            OnLeave();
            detailPage.Operator = od;
            detailPage.Show();
            return detailPage;
        }

        public UIPetDetailPage OpenPetDetail(PetData data)
        {
            // Scaling and OnLeave run only when the pet detail isn't already active, so stepping
            // through pets with SelectPet doesn't repeat them.
            if (!petDetail.gameObject.activeSelf)
            {
                SetCanvasScaler(GetCorrectedMatchRatio());
                OnLeave();
            }
            petDetail.Show();
            petDetail.SetPet(data);
            return petDetail;
        }

        void OnLeave()
        {
            if (!IsOpen)
            {
                return;
            }

            // Slot models are cleared only on page 0; OnBackTo re-enables them under the same
            // check.
            if (page.IsPage(0))
            {
                foreach (var item in _slots)
                {
                    item.ClearModel();
                }
            }
            IsShown = false;
        }

        public void OnBackTo()
        {
            if (!IsOpen)
            {
                return;
            }

            if (page.IsPage(0))
            {
                foreach (var item in _slots)
                {
                    item.EnableModel();
                }
            }

            SetCanvasScaler(0);

            IsShown = true;
        }

        public override void OnUpdate(float deltaTime)
        {
            // The detail page is ticked every frame, but the slots only while the bag is shown on
            // page 0.
            detailPage.OnUpdate();

            if (IsShown && page.IsPage(0))
            {
                foreach (var item in _slots)
                {
                    item.OnUpdate();
                }
            }
        }

        void OnOperatorEnter()
        {
            title.SetLocalizedString("UIOperator", "Title");
            UpdateOperatorBag();
        }

        void OnPetEnter()
        {
            title.SetLocalizedString("UIOperator", "Pet/Title");
            UpdatePetBag();
        }

        public void SelectPet(PetData data, int dir)
        {
            var index = _sortedPets.IndexOf(data);
            if (index == -1)
            {
                return;
            }
            // Moves by dir and clamps to the list: at index 0 with dir -1 the index stays 0, which
            // is the current pet, so nothing opens; pets not in the list are ignored.
            index = Mathf.Clamp(index + dir, 0, _sortedPets.Count - 1);
            var newPet = _sortedPets[index];
            if (newPet == data)
            {
                return;
            }
            OpenPetDetail(newPet);
        }
    }
}
