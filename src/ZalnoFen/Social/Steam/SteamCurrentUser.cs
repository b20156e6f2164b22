/*
 * Exposes the current Steam account through Unity's ILocalUser interface by reading Steamworks and
 * SteamManager state on each property access, with nothing cached. Both Authenticate overloads
 * report SteamManager.Initialized at once through the callback instead of starting any sign-in
 * request.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace ZalnoFen.Social.Steam
{
    public class SteamCurrentUser : ILocalUser
    {
        public bool authenticated => SteamManager.Initialized;

        public IUserProfile[] friends => throw new NotImplementedException();

        /// <summary>
        /// Read from Steamworks on every access and converted with ToString.
        /// </summary>
        public string id => Steamworks.SteamUser.GetSteamID().ToString();

        public Texture2D image => throw new NotImplementedException();

        /// <summary>
        /// Fixed values that are not read from Steam.
        /// </summary>
        public bool isFriend => true;

        public UserState state => UserState.Playing;

        public bool underage => false;

        public string userName => Steamworks.SteamFriends.GetPersonaName();

        public void Authenticate(Action<bool> callback)
        {
            // Runs synchronously, and a null callback is skipped; the result is whatever
            // authenticated returns at this moment.
            callback?.Invoke(authenticated);
        }

        public void Authenticate(Action<bool, string> callback)
        {
            // The message argument is always an empty string.
            callback?.Invoke(authenticated, string.Empty);
        }

        public void LoadFriends(Action<bool> callback)
        {
            throw new NotImplementedException();
        }
    }
}
