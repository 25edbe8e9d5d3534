/*
 * Toy map editing mode: idle, placing, or modifying.
 */
namespace GameCode
{
    public enum ToyMapEditState
    {
        Idle,
        Place,//放置
        Modify,//修改
    }
}
