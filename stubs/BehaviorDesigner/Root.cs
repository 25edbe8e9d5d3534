// Stand-in for the root BehaviorDesigner namespace, which the code imports without taking a type from it.
namespace BehaviorDesigner
{
    /// <summary>Names the stand-in; the namespace exists for `using BehaviorDesigner;` only.</summary>
    public static class BehaviorDesignerStandIn
    {
        public const string Description = "Behavior Designer stand-in: tasks, shared variables and trees run by BehaviorManager.";
    }
}
