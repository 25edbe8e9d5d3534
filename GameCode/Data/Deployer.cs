/*
 * Keeps an in-memory index of which operator and pet occupy each room, and of which special
 * operator supplies each skill type, and rebuilds both from saved data. RestoreDeploys is the load
 * path: standard operators and pets are filed into per-room DeployInfo entries by their saved
 * location, and special operators are indexed by skill type. DeployToRoom and Recall change an
 * item's own deploy state and the index together, publish the item on OnChange, and can show a
 * localized toast.
 */
using System.Collections.Generic;
using Core;
using UniRx;

namespace GameCode.Data
{
    public class Deployer : ClassGameSystem<Deployer>
    {
        /// <summary>
        /// Room entries keyed by DeployInfo.DictKey; each entry holds at most one operator and one
        /// pet.
        /// </summary>
        private readonly DictList<DeployInfo> _deploys = new DictList<DeployInfo>(32);
        /// <summary>
        /// Maps a skill type cast to int to the special operator that provides it; Dictionary.Add
        /// throws on a repeated key, so two special operators sharing a skill type, or registering
        /// the same operator twice, raises an exception.
        /// </summary>
        private readonly Dictionary<int, OperatorData> _skillOperators = new Dictionary<int, OperatorData>(8);

        /// <summary>
        /// Emits the item after each successful deploy or recall; restoring from save does not
        /// emit.
        /// </summary>
        public Subject<IDeploy> OnChange { get; } = new Subject<IDeploy>();

        protected override void OnDestroy()
        {
            _deploys.Clear();
            _skillOperators.Clear();
        }

        public OperatorData GetDeployOfRoom(int roomGenre)
        {
            // A room with no entry yields null, and so does an entry whose operator slot was
            // cleared.
            return _deploys.Find(roomGenre)?.operatorData;
        }

        public PetData GetPetOfRoom(int roomGenre)
        {
            return _deploys.Find(roomGenre)?.petData;
        }

        /// <summary>
        /// Operator types other than Standard and Special are skipped; calling this twice registers
        /// special operators again, see _skillOperators.
        /// </summary>
        public void RestoreDeploys()
        {
            foreach (var operatorData in Data.PlayerData.Data.Operators)
            {
                switch (operatorData.Config.type)
                {
                    case Config.OperatorType.Standard:
                        RestoreDeployment(operatorData);
                        break;
                    case Config.OperatorType.Special:
                        DeploySpecialOperator(operatorData);
                        break;
                }
            }

            foreach (var petData in ListSaveData<PetData>.Collection)
            {
                RestoreDeployment(petData);
            }
        }

        public void DeploySpecialOperator(OperatorData od)
        {
            if (od.Config.Skill1 != null)
            {
                _skillOperators.Add((int)od.Config.Skill1.type, od);
            }

            if (od.Config.Skill2 != null)
            {
                _skillOperators.Add((int)od.Config.Skill2.type, od);
            }

            if (od.Config.Skill3 != null)
            {
                _skillOperators.Add((int)od.Config.Skill3.type, od);
            }
        }

        public bool HasSkill(Config.SkillType skillType)
        {
            return _skillOperators.ContainsKey((int)skillType);
        }

        public OperatorData GetSkillOp(Config.SkillType skillType)
        {
            // A missing skill type leaves the out value at its default, so null is returned.
            _skillOperators.TryGetValue((int)skillType, out var operatorData);
            return operatorData;
        }

        public void RestoreDeployment(IDeploy deploy)
        {
            // An operator that is not deployed reports location 0 (see
            // OperatorData.DeployedLocation), so it is filed under the entry keyed 0.
            SetDeploy(deploy, deploy.DeployedLocation);
        }

        private DeployInfo GetOrAdd(int deployId)
        {
            // Creates the room entry on first use, so the result is never null.
            var deploys = _deploys.Find(deployId);
            if (deploys == null)
            {
                deploys = new DeployInfo(deployId);
                _deploys.Add(deploys);
            }

            return deploys;
        }

        private void SetDeploy(IDeploy od, int deploy)
        {
            var deployInfo = GetOrAdd(deploy);
            // Overwrites the slot of the item's kind; a previous occupant of that slot is replaced
            // without being recalled.
            deployInfo.SetDeployer(od);
        }

        private void OnRecallOperator(IDeploy data)
        {
            // The location is read before ReturnDeploy, which removes the deploy record and would
            // turn it into 0.
            var loc = data.DeployedLocation;
            if (loc != 0)
            {
                var deployInfo = _deploys.Find(loc);
                // The slot is cleared only if it still holds this exact object, so another item
                // deployed to the same room later is left in place.
                if (deployInfo != null &&
                    (ReferenceEquals(deployInfo.operatorData, data) || ReferenceEquals(deployInfo.petData, data)))
                {
                    deployInfo.Remove(data);
                }
            }

            // Runs even when no slot matched, so the item's own deploy state is reset regardless
            // of the index.
            data.ReturnDeploy();

            OnChange.OnNext(data);
        }

        public bool Recall(IDeploy data, bool toast = false)
        {
            bool result;
            // Undeployed items are not touched and no event fires; the result only picks the toast
            // text.
            if (data.IsDeployed)
            {
                OnRecallOperator(data);
                result = true;
            }
            else
            {
                result = false;
            }

            if (toast)
            {
                UI.UITool.ShowLocalizedToast("UIOperator", result ? "RecallSuccess" : "RecallFailed");
            }

            return result;
        }

        public bool DeployToRoom(IDeploy data, int roomGenre, bool toast = false)
        {
            bool result;
            // For operators CanDeploy requires not already deployed and an elapsed cooldown, so a
            // deployed operator must be recalled first.
            if (data.CanDeploy())
            {
                // The index is written before the item's own state, and both happen before
                // OnChange so subscribers see them in agreement.
                SetDeploy(data, roomGenre);
                data.Deploy(roomGenre);
                result = true;

                OnChange.OnNext(data);
            }
            else
            {
                result = false;
            }

            if (toast)
            {
                UI.UITool.ShowLocalizedToast("UIOperator", result ? "DeploySuccess" : "DeployFailed");
            }

            return result;
        }
    }

    /// <summary>
    /// One room's occupants, keyed by room value through DictKey.
    /// </summary>
    public class DeployInfo : IDictListEntry, IDictListEntry<int>
    {
        public OperatorData operatorData;
        public PetData petData;
        public int DictKey { get; }

        public DeployInfo(int deploy)
        {
            DictKey = deploy;
        }

        public void SetDeployer(IDeploy deployer)
        {
            // Dispatches on runtime type; an IDeploy that is neither type changes nothing.
            if (deployer is OperatorData operatorData)
            {
                SetOperator(operatorData);
            }

            if (deployer is PetData petData)
            {
                SetPet(petData);
            }
        }

        public void SetOperator(OperatorData data)
        {
            operatorData = data;
        }

        public void SetPet(PetData od)
        {
            petData = od;
        }

        /// <summary>
        /// Clears the slot matching the item's kind without checking identity; OnRecallOperator
        /// does that check first.
        /// </summary>
        public void Remove(IDeploy deploy)
        {
            if (deploy is OperatorData)
            {
                SetOperator(null);
            }
            if (deploy is PetData)
            {
                SetPet(null);
            }
        }
    }
}
