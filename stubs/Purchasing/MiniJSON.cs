// Stand-in for Unity IAP's UnityEngine.Purchasing.MiniJSON: imported by the project, none of its members are called.
namespace UnityEngine.Purchasing.MiniJSON
{
    public static class Json { }
}
