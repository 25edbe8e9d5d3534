/*
 * Supplies a float skill value for a scene number and skill type.
 */
namespace GameCode.Data
{
    public interface ISkillCaster
    {
        float GetSkillValues(int scene, Config.SkillType type);
    }
}
