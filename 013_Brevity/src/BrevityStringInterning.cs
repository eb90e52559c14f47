/*
 * Keeps an optional shared pool in which equal strings map to one stored instance. Interning is
 * off until UseInterning is set.
 */
using System.Collections.Concurrent;


namespace Brevity
{


    internal static class BrevityStringInterning
        {
        // ======================================== DATA DEFINITIONS =====================

        static ConcurrentDictionary<string, string> _internPool = new ConcurrentDictionary<string, string>();



        // ====================================== PROPERTIES ======================

        public static bool UseInterning { get; set; }



        // ====================================== STATIC METHODS ====================

        public static void Reset()
            {
            // Earlier strings stay valid, but later equal strings will not share their instance.
            _internPool = new ConcurrentDictionary<string, string>();
            }


        public static string Intern(string value)
            {
            if(!BrevityStringInterning.UseInterning) return value;
            if(value==null) return null;

           // GetOrAdd returns the first stored instance for this value.
           return _internPool.GetOrAdd(value, value);
            }


        }

}
