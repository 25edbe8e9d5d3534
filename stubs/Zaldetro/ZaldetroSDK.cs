// Stand-in for the Zaldetro SDK's entry and app configuration (ZaldetroSDK, ZaldetroConfig); no native SDK is here.
namespace Zaldetro.Api
{
    public class ZaldetroSDK
    {
        /// <summary>Nothing native to start here; payments and ads answer through the delegates as they would.</summary>
        public static void initSDK() { }

        public static void setLogDebug(bool debug) { }
    }

    /// <summary>The app's keys for the native SDK; none are set in this build.</summary>
    public class ZaldetroConfig
    {
        public static string getAPPID() => "";

        public static string getAPPKEY() => "";

        public static string getIdForSplash() => "";
    }
}
