// Stand-in for the Zaldetro SDK's JSONObject: turns the maps sent to the native side into JSON text.
using Newtonsoft.Json;

namespace Zaldetro.Api
{
    public class JSONObject
    {
        public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);
    }
}
