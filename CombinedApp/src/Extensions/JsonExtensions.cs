/*
 * Try-style JSON helpers that catch any exception, return a bool for success and set the out value
 * to null on failure.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CombinedApp.Extensions
{
    public static class JsonExtensions
    {
        public static bool TryParseJson(this string json, out JObject jObject)
        {
            try
            {
                // JObject.Parse accepts only a JSON object, so valid JSON such as the array [1]
                // still returns false; null input also returns false.
                jObject = JObject.Parse(json);
                return true;
            }
            catch (Exception e)
            {
                jObject = null;
                return false;
            }
        }
        
        public static bool TryParseJsonToType<T>(this string json, out T returnObject) where T : class
        {
            try
            {
                // The text null deserializes to a null object, so this can return true with a null
                // result; callers should check both.
                returnObject = JsonConvert.DeserializeObject<T>(json);
                
                return true;
            }
            catch (Exception e)
            {
                returnObject = null;
                
                return false;
            }
        }
    }
}
