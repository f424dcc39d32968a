using Newtonsoft.Json;
using System;
using System.Globalization;

namespace Shared.Extensions
{
    public static class JsonExtensions
    {
        public static string Serialize(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        public static string SerializeIndented(this object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }

        public static T Deserialize<T>(this string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// False, with the default value, when the text is not JSON of that type.
        /// </summary>
        public static bool TryDeserialize<T>(this string json, out T result)
        {
            try
            {
                result = JsonConvert.DeserializeObject<T>(json);
                return result != null;
            }
            catch (JsonException)
            {
                result = default;
                return false;
            }
        }

        public static string FirstWordUpperInLocale(this string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            return char.ToUpper(text[0], CultureInfo.CurrentUICulture) + text.Substring(1);
        }
    }

    public static class SharedFileUtility
    {
        public static string FormatFileSize(this long bytes)
        {
            return FileFinder.FormatBytes(bytes);
        }
    }
}
