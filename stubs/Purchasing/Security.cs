// Stand-in for Unity IAP's UnityEngine.Purchasing.Security: the obfuscated receipt data is never decoded here.
namespace UnityEngine.Purchasing.Security
{
    public static class Obfuscator
    {
        /// <summary>Decodes nothing: the data stays encoded and the caller gets an empty array.</summary>
        public static byte[] DeObfuscate(byte[] data, int[] order, int key) => new byte[0];
    }
}
