namespace UnityEngine.Purchasing.Security {
    public class AppleTangle
    {
        public static byte[] Data() {
        	if (IsPopulated == false)
        		return null;
            return Obfuscator.DeObfuscate(data, order, key);
        }
        /// <summary>
        /// Decoded from Base64 during static initialization. A malformed literal would throw there
        /// and surface as a TypeInitializationException on first use of the class.
        /// </summary>
        private static byte[] data = System.Convert.FromBase64String("VpCZo8UCrX03k1W4gx8Kn5XHZWVt9/H3aetPNUWA2+ky/F6mw+JgqkLwdslC8HHR0nFwc3Bwc3BCf3R7C1ITAQEHHxcBUhMRERcCBhMcERfwc3J0e1j0OvSFERZ3c0LzgEJYdAYaHQAbBgtDZEJmdHEndnFhfzMCO6oE7UFmF9MF5rtfcHFzcnPR8HNcMtSFNT8NeixCbXRxJ29RdmpCZPlr+6yLOR6HddlQQnCaakyKInuhf3R7WPQ69IV/c3N3d3Jx8HNzci51ng9L8fkhUqFKtsPN6D14GY1ZjnZ0YXAnIUNhQmN0cSd2eGF4MwICx0jfhn18cuB5w1NkXAanTn+pEGQCHhdSMRcABhsUGxETBhsdHFIzBxZHUWc5ZytvweaFhO7svSLIsyoiUh0UUgYaF1IGGhccUhMCAh4bERNkQmZ0cSd2cWF/MwICHhdSIB0dBm3jqWw1Ipl3nywL9l+ZRNAlPieeWPQ69IV/c3N3d3JCEEN5Qnt0cScgFx4bExwRF1IdHFIGGhsBUhEXAHpZdHN3d3Vwc2RsGgYGAgFIXV0F5+wIftY1+SmmZEVBubZ9P7xmG6PFac/hMFZgWLV9b8Q/7iwRujnyZXdycfBzfXJC8HN4cPBzc3KW49t7dHEnb3x2ZHZmWaIbNeYEe4yGGf/Z0QPgNSEns91dM8GKiZECv5TRPhAeF1IBBhMcFhMAFlIGFwAfAVITVEJWdHEndnlhbzMCAh4XUjEXAAZeUhEXAAYbFBsREwYXUgIdHhsRC3RCfXRxJ29hc3ONdndCcXNzjUJvK9V3ew5lMiRjbAahxflRSTXRpx0IQvBzBEJ8dHEnb31zc412dnFwc8yGAemcoBZ9uQs9RqrQTIsKjRm68mZZohs15gR7jIYZ/1wy1IU1Pw0bFBsREwYbHRxSMwcGGh0AGwYLQ11C87F0ell0c3d3dXBwQvPEaPPBeixC8HNjdHEnb1J28HN6QvBzdkIFBVwTAgIeF1wRHR9dEwICHhcREwATEQYbERdSAQYTBhcfFxwGAVxCT1QVUvhBGIV/8L2smdFdiyEYKRb9AfMStGkpe13gwIo2OoISSuxnh7trAIcvfKcNLemAV3HIJ/0/L3+Dq0QNs/Unq9Xry0AwiaqnA+wM0yANM9rqi6O4FO5WGWOi0cmWaVixbTcMbT4ZIuQz+7YGEHli8TP1Qfjz2q4MUEe4V6erfaQZptBWUWOF095HQENGQkFEKGV/QUdCQEJLQENGQgYbFBsREwYXUhALUhMcC1ICEwAGUhMcFlIRFwAGGxQbERMGGx0cUgJE6z5fCsWf/umugQXpgASgBUI9s1IxM0Lwc1BCf3R7WPQ69IV/c3NzshFBBYVIdV4kmah9U3yoyAFrPccV/XrGUoW53l5SHQLETXNC/sUxvR4XUjscEVxDVEJWdHEndnlhbzMCHBZSER0cFhsGGx0cAVIdFFIHARdBRChCEEN5Qnt0cSd2dGFwJyFDYX3vT4FZO1pouoy8x8t8qyxupLlPw0Iqnih2QP4awf1vrBcBjRUsF84CHhdSIB0dBlIxM0JsZX9CREJGQEJjdHEndnhheDMCAh4XUjscEVxDItj4p6iWjqJ7dUXCBwdT");
        /// <summary>
        /// Data, order and key are consumed together, so changing one alone changes what Data
        /// returns.
        /// </summary>
        private static int[] order = new int[] { 53,49,53,40,34,5,27,31,16,47,51,53,23,34,20,41,23,41,49,38,35,49,59,35,30,30,42,51,44,29,52,44,50,50,53,37,50,50,46,56,55,46,58,46,52,54,52,56,54,54,53,57,54,55,54,55,59,58,58,59,60 };
        private static int key = 114;
        public static readonly bool IsPopulated = true;
    }
}
