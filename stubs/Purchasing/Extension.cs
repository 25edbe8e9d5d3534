// Stand-in for Unity IAP's UnityEngine.Purchasing.Extension: the purchasing module that ConfigurationBuilder takes.
namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
}
