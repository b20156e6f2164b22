/*
 * Implements Unity's ISocialPlatform over Steamworks user stats and supports only achievements;
 * leaderboards, friends, users, authentication and the UIs throw NotSupportedException. The
 * constructor registers three Steam callbacks, requests current stats and records the app ID that
 * each handler compares against. LoadAchievementDescriptions and LoadAchievements queue their
 * callbacks, and OnStatsReceived drains the queues when a successful stats reply for this app
 * arrives. Descriptions are built once and cached, while achievement objects are rebuilt on each
 * reply that finds callbacks waiting.
 */
using Steamworks;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace ZalnoFen.Social.Steam
{
  public class SteamPlatform : ISocialPlatform
  {
    private AppId_t appId;
    /// <summary>
    /// Held in fields so the registrations stay referenced while the platform exists.
    /// </summary>
    private Callback<UserStatsReceived_t> statsReceivedCallback;
    private Callback<UserAchievementStored_t> achievementStoredCallback;
    private Callback<UserStatsStored_t> userStatsStoredCallback;

    /// <summary>
    /// Null until the first successful stats reply, and never rebuilt after that, even if a later
    /// reply reports a different count.
    /// </summary>
    IAchievementDescription[] achievementDescriptions;

    public SteamPlatform()
    {
      achievementStoredCallback = Callback<UserAchievementStored_t>.Create(OnAchievementsStored);
      statsReceivedCallback = Callback<UserStatsReceived_t>.Create(OnStatsReceived);
      userStatsStoredCallback = Callback<UserStatsStored_t>.Create(OnUserStatsStored);

      SteamUserStats.RequestCurrentStats();
      appId = SteamUtils.GetAppID();

      Debug.Log("SteamUtils.GetAppID: " + appId);
    }

    /// <summary>
    /// These callbacks wait for the next successful OnStatsReceived; a failed reply or one for
    /// another app leaves them queued.
    /// </summary>
    List<Action<IAchievementDescription[]>> enqueuedDescriptionFetches = new List<Action<IAchievementDescription[]>>();
    List<Action<IAchievement[]>> enqueuedAchievementFetches = new List<Action<IAchievement[]>>();

    SteamCurrentUser _currentUser;
    public ILocalUser localUser
    {
      get
      {
        if (_currentUser == null)
        {
          _currentUser = new SteamCurrentUser();
        }
        return _currentUser;
      }
    }

    public void Authenticate(ILocalUser user, Action<bool> callback)
    {
      throw new NotSupportedException();
    }

    public void Authenticate(ILocalUser user, Action<bool, string> callback)
    {
      throw new NotSupportedException();
    }

    public IAchievement CreateAchievement()
    {
      return new SteamAchievement();
    }

    public ILeaderboard CreateLeaderboard()
    {
      throw new NotSupportedException();
    }

    public bool GetLoading(ILeaderboard board)
    {
      throw new NotSupportedException();
    }

    public void LoadAchievementDescriptions(Action<IAchievementDescription[]> callback)
    {
      if (achievementDescriptions != null)
      {
        if (callback != null)
        {
          callback(achievementDescriptions);
        }
      }
      else
      {
        // A queued null callback is allowed because the drain loop skips nulls.
        enqueuedDescriptionFetches.Add(callback);
      }
    }

    public void LoadAchievements(Action<IAchievement[]> callback)
    {
      // Every call issues a new stats request, but one reply answers all callbacks queued so far.
      SteamUserStats.RequestCurrentStats();
      enqueuedAchievementFetches.Add(callback);
    }

    public void LoadFriends(ILocalUser user, Action<bool> callback)
    {
      throw new NotSupportedException();
    }

    public void LoadScores(ILeaderboard board, Action<bool> callback)
    {
      throw new NotSupportedException();
    }

    public void LoadScores(string leaderboardID, Action<IScore[]> callback)
    {
      throw new NotSupportedException();
    }

    public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
    {
      throw new NotSupportedException();
    }

    public void ReportProgress(string achievementID, double progress, Action<bool> callback)
    {
      if (string.IsNullOrEmpty(achievementID))
      {
        // An empty ID also throws ArgumentNullException.
        throw new ArgumentNullException("achievementID");
      }
      // Progress is all-or-nothing: 100 or more unlocks, and anything lower, such as 99.9, clears
      // an achievement that is already unlocked.
      if (progress >= 100d)
      {
        SteamUserStats.SetAchievement(achievementID);
      }else
      {
        SteamUserStats.ClearAchievement(achievementID);
      }
      // The callback receives StoreStats's immediate return value, not the result later reported
      // to OnUserStatsStored. Exceptions thrown by the callback are logged and swallowed.
      var status = SteamUserStats.StoreStats();

      if (callback != null)
      {
        try
        {
          callback(status);
        }
        catch (Exception caught)
        {
          Debug.LogException(caught);
        }
      }
    }

    public void ReportScore(long score, string board, Action<bool> callback)
    {
      throw new NotSupportedException();
    }

    public void ShowAchievementsUI()
    {
      throw new NotSupportedException();
    }

    public void ShowLeaderboardUI()
    {
      throw new NotSupportedException();
    }


    /// <summary>
    /// Nothing is cleared immediately. The clearing runs, and is stored, only after the next
    /// successful stats reply delivers the achievement list.
    /// </summary>
    public void ClearAchievements()
    {
      Debug.Log("CLEAR CHEEVO REQUEST!");
      this.LoadAchievements(cheevos =>
      {
        // Runs inside OnStatsReceived and clears every achievement built from that reply's count.
        foreach (var cheevo in cheevos)
        {
          Debug.Log("\tClearing " + cheevo.id);
          SteamUserStats.ClearAchievement(cheevo.id);
        }
        SteamUserStats.StoreStats();
      });
    }

    private void OnAchievementsStored(UserAchievementStored_t callbackResult)
    {
      // Replies for other app IDs are ignored, here and in both handlers below.
      if (callbackResult.m_nGameID != appId.m_AppId)
      {
        return;
      }

      Debug.LogFormat(
          "OnAchievementsStored: {0}: {1}/{2}",
          callbackResult.m_rgchAchievementName,
          callbackResult.m_nCurProgress,
          callbackResult.m_nMaxProgress
      );
    }

    private void OnUserStatsStored(UserStatsStored_t callbackResult)
    {
      if (callbackResult.m_nGameID != appId.m_AppId)
      {
        return;
      }

      // This handler only logs; no queued work depends on the store result.
      if (callbackResult.m_eResult != EResult.k_EResultOK)
      {
        Debug.LogErrorFormat("OnUserStatsStored failed. Result: " + callbackResult.m_eResult);
        return;
      }

      Debug.Log("OnUserStatsStored: " + callbackResult.m_eResult);

    }

    private void OnStatsReceived(UserStatsReceived_t callbackResult)
    {
      
      if (callbackResult.m_nGameID != appId.m_AppId)
      {
        return;
      }

      if (callbackResult.m_eResult != EResult.k_EResultOK)
      {
        Debug.LogErrorFormat("OnStatsReceived failed. Result: " + callbackResult.m_eResult);
        return;
      }

      // This count sizes both arrays, and each entry is built from its index i.
      uint cheevoCount = SteamUserStats.GetNumAchievements();
      Debug.Log("OnStatsReceived!! SteamUserStats.GetNumAchievements: " + cheevoCount);


      if (achievementDescriptions == null)
      {
        achievementDescriptions = new IAchievementDescription[cheevoCount];
        for (uint i = 0; i < cheevoCount; i++)
        {
          SteamAchievementDescription cheevo = new SteamAchievementDescription(i);
          achievementDescriptions[i] = cheevo;
        }

        // Description callbacks are drained only by the reply that first fills the cache; after
        // that, LoadAchievementDescriptions answers directly.
        foreach (var tryGetDescription in enqueuedDescriptionFetches)
        {
          if (tryGetDescription != null)
          {
            tryGetDescription(this.achievementDescriptions);
          }
        }
        enqueuedDescriptionFetches.Clear();
      }

      // When nothing is queued, as after the constructor's initial request, no achievement objects
      // are built.
      if (enqueuedAchievementFetches.Count > 0)
      {
        IAchievement[] achievements = new IAchievement[cheevoCount];
        for(uint i = 0; i < cheevoCount; i ++)
        {
          SteamAchievement cheevo = new SteamAchievement(i);
          achievements[i] = cheevo;
        }

        foreach(var getRemaining in this.enqueuedAchievementFetches)
        {
          if(getRemaining != null)
          {
            getRemaining(achievements);
          }
        }
        // Cleared so that each queued callback is answered only once.
        enqueuedAchievementFetches.Clear();
      }
    }
  }
}
