using System.Collections.Generic;

namespace CombinedApp.Extensions
{
    public static class MaxEventsExtensions
    {
        /// <summary>
        /// Starts from a copy of the "_" defaults, then adds or overrides the short code's keys.
        /// Example: "_"={a:5,b:3} with code={b:1,c:9} gives {a:5,b:1,c:9}.
        /// </summary>
        public static Dictionary<string, int> GetShortcodeMaxEvents(this Dictionary<string, Dictionary<string, int>> maxEvents, string shortCode)
        {
            var retval = maxEvents.ContainsKey("_") ? new Dictionary<string, int>(maxEvents["_"]) : new Dictionary<string, int>();

            if (string.IsNullOrEmpty(shortCode)) return retval;
            
            //if it exist, replace "_" keys provided by short code keys
            if (maxEvents.ContainsKey(shortCode))
            {
                foreach (var pair in maxEvents[shortCode])
                {
                    retval[pair.Key] = pair.Value;
                }
            }

            return retval;
        }
    }
}
