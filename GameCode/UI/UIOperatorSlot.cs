/*
 * Renders one grid cell for an operator config: name, description, quality stars, the room icons
 * and names covered by up to three skills, and a 3D model. SetLockedOperator, SetUnlockedOperator
 * and SetUnknownOperator pick the presentation state. Only the unlocked form keeps OperatorData,
 * and only then does a click reach the owning UIOperator. The model is hidden on disable and
 * released on destroy, and OnUpdate has to be called from outside.
 */
using Core;
using GameCode.Data;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

namespace GameCode.UI
{
    public class UIOperatorSlot : MonoBehaviour
    {
        public Text operatorName;
        public Text roomNames;
        /// <summary>
        /// Sized for three icons, at most one per room type of the skills.
        /// </summary>
        public UIListItemImagePool roomIcons;
        public Text detail;
        public Text condition;
        public LocalizedString allRoomBuff;

        /// <summary>
        /// Receives OnOperatorSelect when an unlocked slot is clicked.
        /// </summary>
        public UIOperator Owner { private get; set; }

        public Config.ConfigOperator.Data Config { get; private set; }

        public OperatorData Od { get; set; }

        UIStateHelper _state;
        [SerializeField] UIModel3DOperator operatorModel;
        /// <summary>
        /// Pool sized for six stars, one per point of maxQuality.
        /// </summary>
        [SerializeField] UIListItemTransformPool stars;

        void Awake()
        {
            roomIcons.Init(3);
            _state = GetComponentInChildren<UIStateHelper>();
            GetComponent<Button>().onClick.AddListener(OnPointerClick);
            stars.Init(6);
        }

        void AppendRoomName(string rName)
        {
            // Builds a comma-joined list, for example "Bar,Gym". A name that already appears
            // anywhere inside the current text is not appended again.
            if (roomNames.text.Length > 0)
            {
                if (!roomNames.text.Contains(rName))
                    roomNames.text += $",{rName}";
            }
            else
            {
                roomNames.text = rName;
            }
        }

        void SetSkillInfo(int roomGenre)
        {
            // Genre 0 stands for a buff to every room, and its localized text is appended when it
            // resolves.
            if (roomGenre == 0)
            {
                allRoomBuff.OnLocalizedText(AppendRoomName);
                return;
            }

            // Other genres pack the type and level as type*1000+level. For example, 2003 gives
            // RoomType 2 and RoomLevel 3.
            var genre = (Config.RoomType)(roomGenre / 1000);
            var level = (Config.RoomLevel)(roomGenre % 1000);
            SpawnSkillIcon(genre, level);
            
            UITool.GetRoomName(genre, level, AppendRoomName);
        }

        void SpawnSkillIcon(Config.RoomType rt, Config.RoomLevel rl)
        {
            // Icons are keyed by a game object name set to the numeric room type, so a second
            // skill in the same room type adds no icon.
            foreach (var image in roomIcons.pool.UsingItems)
            {
                if (image.gameObject.name == ((int)rt).ToString()) return;
            }
            
            Image icon = roomIcons.SpawnItem();
            icon.gameObject.name = ((int)rt).ToString();
            UITool.SetRoomIconImage(icon, rt, rl);
        }

        void UpdateSkills(Config.ConfigOperator.Data config)
        {
            // The icons and names are cleared first because a slot is reused for different
            // configs.
            roomIcons.Clear();
            roomNames.text = string.Empty;
            
            if (config.HasSkill1)
            {
                SetSkillInfo(config.Skill1.scene);
            }
            
            if (config.HasSkill2)
            {
                SetSkillInfo(config.Skill2.scene);
            }

            if (config.HasSkill3)
            {
                SetSkillInfo(config.Skill3.scene);
            }
        }

        void SetOperator(Config.ConfigOperator.Data config)
        {
            Config = config;
            UpdateSkills(config);
            detail.text = config.desc;
            operatorName.text = config.name;
            ShowQualityStars();
            // Releases any model from an earlier config before spawning the one for this config.
            operatorModel.UnSpawn();
            operatorModel.Instantiate(config.path);
        }

        public void OnUpdate()
        {
            operatorModel.UpdateModel();
        }

        void OnDisable()
        {
            ClearModel();
        }

        private void OnDestroy()
        {
            operatorModel?.UnSpawn();
        }

        public void ClearModel()
        {
            operatorModel.SetActive(false);
        }

        public void EnableModel()
        {
            operatorModel.SetActive(true);
        }
        
        public void SetLockedOperator(Config.ConfigOperator.Data config)
        {
            // Locked slots keep no OperatorData, so clicks on them do nothing.
            Od = null;
            SetOperator(config);
            condition.text = config.unlockCondition;
            
            // Resets the colour, since a reused slot may have been blackened before.
            operatorModel.SetColor(Color.white);
            if (config.type == global::Config.OperatorType.Standard)
            {
                _state.SetState("Locked");
            }
            else if (config.unlockType == global::Config.OperatorUnlockType.Activity)
            {
                bool shownInActivity = false;
                global::Config.ConfigActivity.MoveOver(Game.GetServerDateTime(), (data) =>
                {
                    if (HasManagerReward(data.Prize1, config.id))
                    {
                        shownInActivity = true;
                    }
                    else if (HasManagerReward(data.Prize2, config.id))
                    {
                        shownInActivity = true;
                    }
                    else if (HasManagerReward(data.Prize3, config.id))
                    {
                        shownInActivity = true;
                    }
                });
                
                operatorModel.SetColor(shownInActivity ? Color.white : Color.black);
                _state.SetState(shownInActivity ? "Locked" : "Dark");
            }
            else
            {
                _state.SetState("Locked");
            }
        }

        bool HasManagerReward(Config.PlayerItem rd, int managerId)
        {
            // True only for a Manager-type item whose id equals managerId.
            if (rd == null) return false;
            if (rd.type == global::Config.PlayerItemType.Manager && rd.id == managerId) return true;
            return false;
        }

        public void SetUnlockedOperator(OperatorData od)
        {
            Od = od;
            SetOperator(od.Config);
            _state.SetState("Unlocked");
        }

        public void SetUnknownOperator(Config.ConfigOperator.Data config)
        {
            Od = null;
            SetOperator(config);
            condition.text = config.unlockCondition;
            _state.SetState("Dark");
        }

        void OnPointerClick()
        {
            if (Od != null)
                Owner.OnOperatorSelect(Od);
        }

        void ShowQualityStars()
        {
            stars.Clear();
            if (Config != null)
            {
                for (int i = 0; i < Config.maxQuality; i++)
                {
                    // One star per point of maxQuality; for example, 4 gives four stars.
                    stars.SpawnItem().gameObject.SetActive(true);
                }
            }
        }
    }
}
