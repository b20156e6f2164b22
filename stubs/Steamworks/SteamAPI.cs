// Stand-in for Steamworks.NET's API classes. Steam (sign-in and licence) is not rebuilt: this stand-in never signs in.
// SteamAPI.Init() refuses (no client, no licence) and RestartAppIfNecessary never restarts, so the game's Steam code
// behind SteamManager.Initialized is never reached; those members only return defaults (empty, 0, false).
using System.Text;

namespace Steamworks
{
    public static class SteamAPI
    {
        public static bool RestartAppIfNecessary(AppId_t unOwnAppID)
        {
            return false;
        }

        public static bool Init()
        {
            return false;
        }

        public static void Shutdown()
        {
        }

        public static void RunCallbacks()
        {
        }
    }

    // No native binaries are loaded, so the layout and binary checks pass trivially.
    public static class Packsize
    {
        public static bool Test()
        {
            return true;
        }
    }

    public static class DllCheck
    {
        public static bool Test()
        {
            return true;
        }
    }

    public delegate void SteamAPIWarningMessageHook_t(int nSeverity, StringBuilder pchDebugText);

    public static class SteamClient
    {
        public static void SetWarningMessageHook(SteamAPIWarningMessageHook_t pFunction)
        {
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            return default(CSteamID);
        }
    }

    public static class SteamFriends
    {
        public static string GetPersonaName()
        {
            return string.Empty;
        }
    }

    public static class SteamUtils
    {
        public static AppId_t GetAppID()
        {
            return AppId_t.Invalid;
        }
    }

    public static class SteamUserStats
    {
        public static bool RequestCurrentStats()
        {
            return false;
        }

        public static uint GetNumAchievements()
        {
            return 0;
        }

        public static string GetAchievementName(uint iAchievement)
        {
            return string.Empty;
        }

        public static string GetAchievementDisplayAttribute(string pchName, string pchKey)
        {
            return string.Empty;
        }

        public static bool GetAchievementAndUnlockTime(string pchName, out bool pbAchieved, out uint punUnlockTime)
        {
            pbAchieved = false;
            punUnlockTime = 0;
            return false;
        }

        public static bool SetAchievement(string pchName)
        {
            return false;
        }

        public static bool ClearAchievement(string pchName)
        {
            return false;
        }

        public static bool StoreStats()
        {
            return false;
        }
    }
}
