/*
 * Applies skill modifiers from whatever is deployed to a room, staff first and then a pet, to a
 * running value. Each subclass multiplies the current value by one skill type's value and returns
 * that as a delta, so the reducers negate it and the booster keeps it positive.
 */
using Config;
using SimpleJSON;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCode.Data {
    public class RoomOperatorSkill {
        public int roomTypeId;
        public void Value(ref float value) {
            var roomOP = Deployer.instance.GetDeployOfRoom(roomTypeId);
            
            if (roomOP != null) {
                // Effects stack multiplicatively: with skill values 0.2 and 0.1, a reducer turns
                // 100 into 80 and then 72, since the pet's delta is taken from the already reduced
                // value.
                value += OnValue(roomOP, value);
            }

            var roomPet = Deployer.instance.GetPetOfRoom(roomTypeId);
            if (roomPet != null) {
                value += OnValue(roomPet, value);
            }
        }

        protected virtual float OnValue(ISkillCaster od, float value) {
            return value;
        }
    }

    public class SalaryReducer : RoomOperatorSkill {
        protected override float OnValue(ISkillCaster od, float value) {
            value *= -od.GetSkillValues(roomTypeId, SkillType.SalaryReduce);
            return value;
        }

    }
    public class CoinBooster : RoomOperatorSkill {
        protected override float OnValue(ISkillCaster od, float value) {
            value *= od.GetSkillValues(roomTypeId, SkillType.CoinBonus);
            return value;
        }

    }
    public class ServiceTimeReducer : RoomOperatorSkill {
        protected override float OnValue(ISkillCaster od, float value) {
            value *= -od.GetSkillValues(roomTypeId, SkillType.ServiceTimeReduce);
            return value;
        }


    }

    public class ItemLevelUpCostReducer : RoomOperatorSkill {
        protected override float OnValue(ISkillCaster od, float value) {
            value *= -od.GetSkillValues(roomTypeId, SkillType.ItemLevelCostReduce);
            return value;
        }
    }
}
