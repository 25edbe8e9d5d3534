namespace UnityEngine.Purchasing.Security {
    public class GooglePlayTangle
    {
        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
        private static byte[] data = System.Convert.FromBase64String("V9Ta1eVX1N/XV9TU1WQSUyy6nem4B6RFC9HpQ83uwR+lLPtwo0olTuVX1Pfl2NPc/1OdUyLY1NTU0NXWSW94PvM/5VO9954AioqxLtXRBS7v+gKf6LKLaxMMJ7JToKvz+tmKPqcBnRMrQZDFWSZZnU6E8aCmBlfKIZg6aMbYMvWHxxHvuIiKilEgplrhHtZvzmztVYpbPJ8lLLzPGbxBGMWesV1y+M0UpXhtpEk1nwGDziyW6zSeIQ2Ejtsl0iOLb4Br1rEAo4RKDj7XtV4D53S33483AM/2e7NzubsuWtN0toUHE7c3UNbSBetmBJrXllct4/bfThRffaI3Jkz+6EbO2W1+RV4ceai0f/vQUmXGzdVzEjSUdmK4wOkZciDuotfW1NXU");
        private static int[] order = new int[] { 1,3,3,10,11,12,10,7,8,11,10,12,12,13,14 };
        private static int key = 213;
        /// <summary>
        /// Because this is initialized to true and readonly, the null branch in Data is not taken.
        /// </summary>
        public static readonly bool IsPopulated = true;
    }
}
