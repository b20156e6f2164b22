/*
 * Wraps one Steam achievement as a Unity IAchievement. The index constructor reads the
 * achievement's name, unlock state and unlock time from SteamUserStats. ReportProgress forwards
 * the id and percentage to the active Unity social platform.
 */
using Steamworks;
using System;
using UnityEngine.SocialPlatforms;

namespace ZalnoFen.Social.Steam {
  public class SteamAchievement : IAchievement {
    private Callback<UserStatsReceived_t> statsReceivedCallback;

    public SteamAchievement() { }
    public SteamAchievement(uint achievementIdx) {
      InitializeWithId(SteamUserStats.GetAchievementName(achievementIdx));
    }

    /// <summary>
    /// Derived from the percentage, so setting percentCompleted to 100 or more marks the
    /// achievement as completed.
    /// </summary>
    public bool completed { get { return percentCompleted >= 100; } }

    public bool hidden { get { return false; } }

    public string id { get; set; }

    public DateTime lastReportedDate { get; set; }

    public double percentCompleted { get; set; }

    public void ReportProgress(Action<bool> callback) {
      if (string.IsNullOrEmpty(id)) {
        throw new System.InvalidOperationException("No ID provided!");
      }
      UnityEngine.Social.Active.ReportProgress(id, percentCompleted, callback);
    }

    private void OnStatsReceived(UserStatsReceived_t callbackData) {
    }

    private void InitializeWithId(string id) {
      this.id = id;

      // Retrieve the achievement state from Steam
      bool achieved = false;
      uint unlockTime = 0;
      // unlockTime is seconds since the Unix epoch. A value of 0 gives 1970-01-01 UTC as
      // lastReportedDate.
      SteamUserStats.GetAchievementAndUnlockTime(id, out achieved, out unlockTime);

      // Convert the unlock time to a DateTime
      DateTime epochTime = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc); // Unix epoch
      epochTime = epochTime.AddSeconds(unlockTime);
      lastReportedDate = epochTime;

      // Set initial progress values
      if (achieved) {
        percentCompleted = 100;
      } else {
        percentCompleted = 0;
      }
    }
  }
}
