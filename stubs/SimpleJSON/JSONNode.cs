// Stand-in for the SimpleJSON namespace, which the code imports without using it: its base node type only.
namespace SimpleJSON
{
    /// <summary>Base of SimpleJSON's nodes; the project uses none.</summary>
    public abstract class JSONNode
    {
    }
}
