// Stand-in for Steamworks.NET (namespace Steamworks): the Steam client API the game calls. No Steam
// client runs here, so the API reports that: IsSteamRunning and Init return false, and every stats call
// fails without touching anything. Callbacks can be registered, but no client ever posts a result.
using System.Collections.Generic;

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultNoConnection = 3
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }
    }

    public struct CGameID
    {
        public ulong m_GameID;

        public CGameID(AppId_t appId)
        {
            m_GameID = appId.m_AppId;
        }

        public static explicit operator ulong(CGameID id) => id.m_GameID;
    }

    public struct UserStatsReceived_t
    {
        public ulong m_nGameID;
        public EResult m_eResult;
    }

    public static class SteamAPI
    {
        /// <summary>Whether a Steam client is running: none is.</summary>
        public static bool IsSteamRunning() => false;

        /// <summary>Connects to the running Steam client; fails, as none runs.</summary>
        public static bool Init() => false;

        /// <summary>Hands the results the client posted to the registered callbacks: with no client
        /// running no result is ever posted, so there is nothing to hand out.</summary>
        public static void RunCallbacks()
        {
        }

        public static void Shutdown()
        {
            CallbackDispatcher.Clear();
        }
    }

    public static class SteamUtils
    {
        /// <summary>The app ID the client runs the game under; without a client there is none (0).</summary>
        public static AppId_t GetAppID() => new AppId_t(0);
    }

    /// <summary>User stats and achievements: without a client every call fails.</summary>
    public static class SteamUserStats
    {
        public static bool RequestCurrentStats() => false;
        public static bool StoreStats() => false;
        public static bool ResetAllStats(bool bAchievementsToo) => false;
        public static bool SetAchievement(string pchName) => false;
        public static bool ClearAchievement(string pchName) => false;
        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress) => false;
        public static bool SetStat(string pchName, int nData) => false;

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            pbAchieved = false;
            return false;
        }

        public static bool GetStat(string pchName, out int pData)
        {
            pData = 0;
            return false;
        }
    }

    /// <summary>The handlers registered with Callback.Create, until SteamAPI.Shutdown.</summary>
    internal static class CallbackDispatcher
    {
        private static readonly List<object> registered = new List<object>();

        internal static void Register(object callback) { lock (registered) registered.Add(callback); }

        internal static void Clear() { lock (registered) registered.Clear(); }
    }

    /// <summary>A registered handler for client results of type T.</summary>
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        internal readonly DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            CallbackDispatcher.Register(callback);
            return callback;
        }

    }
}
