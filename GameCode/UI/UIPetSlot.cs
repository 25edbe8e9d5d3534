/*
 * Renders one pet entry in a list: icon, name, skill text, status, owning operator, the hotel icon
 * while deployed and the skill's room icon. Clicking the entry opens the detail page for the
 * stored pet through UIOperator.Instance.
 */
using Config;
using GameCode.Data;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
    public class UIPetSlot : MonoBehaviour
    {
        public Text title;
        public Image location;
        public Image icon;
        public Image skillRoom;
        public Text status;
        public Text skill;
        public Text ownerLabel;
        public Image ownerIcon;

        public PetData Data { get; private set; }

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(OnClickSlot);
        }

        /// <summary>
        /// Turns a status into its localization key, so a status value named X gives "Pet/X".
        /// </summary>
        private string PetStatusToString(PetStatus petStatus)
        {
            return "Pet/" + petStatus.ToString();
        }

        private void OnClickSlot()
        {
            UIOperator.Instance.OpenPetDetail(Data);
        }

        /// <summary>
        /// Called with no argument, it redraws the pet stored by the last call; when both the
        /// argument and the stored pet are null, it does nothing. Here the skill text uses a single
        /// formatted skill value.
        /// </summary>
        public void UpdateData(PetData data = null)
        {
            data ??= Data;

            if (data == null)
            {
                return;
            }
            Data = data;

            UITool.SetImageSprite(icon, AssetHelper.Pet(data.Config.path));
            title.text = data.Config.name;

            var petSkillData = data.Skill;
            skill.text = petSkillData != null ? string.Format(petSkillData.desc, data.GetSkillValue.ToString("f0")) : string.Empty;
            UITool.SetLocalizedString(status, "UIOperator", PetStatusToString(data.Status));

            // The owner row is hidden when no operator is found for the pet's linkOperator id.
            var op = PlayerData.Data.FindOperator(data.linkOperator);
            if (op != null)
            {
                UITool.SetLocalizedString(ownerLabel, "UIOperator", "Pet/Own", s => op.Config.name + s);
                UITool.SetImageSprite(ownerIcon, AssetHelper.OperatorIcon(op.Config.path));
                ownerLabel.SetParentActive(true);
            }
            else
            {
                ownerLabel.SetParentActive(false);
            }

            if (data.IsDeployed)
            {
                UITool.SetHotelIconImage(location, data.deploy.hotelId);
                location.gameObject.SetActive(true);
            }
            else
            {
                location.gameObject.SetActive(false);
            }

            if (petSkillData == null)
            {
                skillRoom.gameObject.SetActive(false);
                return;
            }
            // The skill's scene string is parsed into a room type and level for the room icon.
            RoomType roomType = default;
            RoomLevel roomLevel = default;
            ConfigSkill.Parse(Data.Skill.scene, out roomType, out roomLevel);
            UITool.SetRoomIconImage(skillRoom, roomType, roomLevel);
            skillRoom.gameObject.SetActive(true);
        }
    }
}
