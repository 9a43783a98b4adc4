global using a = IxraVik;

using System.Collections.Generic;

namespace IxraVik
{
    /// <summary>
    /// Stand-in for the accessors of this program's encoded string table, which is not part of
    /// this source; the alias above lets it serve as a.StringTable too. It decodes nothing: each
    /// call returns a marker naming the id, such as "hidden:1390", so the code that asks for a
    /// hidden string runs and fails as it handles failure. CheckFlag is not a string: it keeps
    /// real one-time flags.
    /// </summary>
    public static class StringTable
    {
        private static readonly HashSet<int> flags = new HashSet<int>();

        public static string ZZjUuhaX4(int id)
        {
            return "hidden:" + id;
        }

        public static string Get(int id)
        {
            return ZZjUuhaX4(id);
        }

        public static string GetString(int id)
        {
            return ZZjUuhaX4(id);
        }

        /// <summary>
        /// True when flag id was already set; sets it.
        /// </summary>
        public static bool CheckFlag(int id)
        {
            lock (flags)
            {
                return !flags.Add(id);
            }
        }
    }
}
