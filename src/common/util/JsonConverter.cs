/*
 * Serializes any object to JSON text using Newtonsoft.Json's default settings.
 */
using Newtonsoft.Json;

namespace com.sap.nw.nwbc.util
{
    public static class JsonConverter
    {
        public static string ConvertObjectToJson(object value) => JsonConvert.SerializeObject(value);
    }
}
