// Stand-in for the Cinemachine.Utility namespace, which the code imports without taking anything from it.
namespace Cinemachine.Utility
{
    /// <summary>Vector helpers of the utility namespace; the project calls none.</summary>
    public static class UnityVectorExtensions
    {
    }
}
