using System;
using Newtonsoft.Json.Linq;

namespace Shared.Extensions
{
    public static class JsonParseExtensions
    {
        /// <summary>
        /// The JSON object in the text, or null when the text is not one.
        /// </summary>
        public static JObject JsonParse(this string json)
        {
            try
            {
                return JToken.Parse(json) as JObject;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
