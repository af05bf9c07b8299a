// Stand-in for Steamworks.NET (the SteamManager sample component and SteamUserStats). Steam is a
// store and sign-in service and no Steam client runs here, so it answers "not initialised"; only a
// test's own call may set Initialized, and then achievements are kept in memory.
using System.Collections.Generic;

public class SteamManager : UnityEngine.MonoBehaviour
{
    public static bool Initialized { get; internal set; }
}

namespace Steamworks
{
    public static class SteamUserStats
    {
        internal static readonly HashSet<string> Achieved = new HashSet<string>();

        public static bool RequestCurrentStats()
        {
            return SteamManager.Initialized;
        }

        public static bool GetAchievement(string name, out bool achieved)
        {
            achieved = SteamManager.Initialized && Achieved.Contains(name);
            return SteamManager.Initialized;
        }

        public static bool SetAchievement(string name)
        {
            if (!SteamManager.Initialized)
                return false;
            Achieved.Add(name);
            return true;
        }

        public static bool StoreStats()
        {
            return SteamManager.Initialized;
        }
    }
}
