/*
 * Builds a Unity IAchievementDescription from the Steam achievement at an index, reading its API
 * name, its "name" display attribute as the title and its "desc" attribute for both descriptions.
 * It is never hidden, has no image and is worth zero points.
 */
using Steamworks;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace ZalnoFen.Social.Steam {
  public class SteamAchievementDescription : IAchievementDescription {
    public SteamAchievementDescription(uint achievementIdx) {
      id = SteamUserStats.GetAchievementName(achievementIdx);
      title = SteamUserStats.GetAchievementDisplayAttribute(id, "name");
      achievedDescription = unachievedDescription = SteamUserStats.GetAchievementDisplayAttribute(id, "desc");
    }

    public string achievedDescription { get; private set; }

    public bool hidden { get { return false; } }

    public string id { get; set; }

    public Texture2D image {
      get {
        return null;
      }
    }

    public int points { get { return 0; } }

    public string title { get; private set; }

    public string unachievedDescription { get; private set; }
  }
}
