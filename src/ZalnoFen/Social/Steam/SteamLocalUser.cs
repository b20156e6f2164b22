/*
 * Implements Unity's ILocalUser interface for a Steam local user. isFriend returns true, and every
 * other property and both Authenticate overloads and LoadFriends throw NotImplementedException
 * when used. Code that receives this type can therefore only read isFriend without catching an
 * exception.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace ZalnoFen.Social.Steam
{
    public class SteamLocalUser : ILocalUser
    {
        public bool authenticated => throw new NotImplementedException();

        public IUserProfile[] friends => throw new NotImplementedException();

        public string id => throw new NotImplementedException();

        public Texture2D image => throw new NotImplementedException();

        /// <summary>
        /// A constant, and the only member here that returns a value.
        /// </summary>
        public bool isFriend => true;

        public UserState state => throw new NotImplementedException();

        public bool underage => throw new NotImplementedException();

        public string userName => throw new NotImplementedException();

        /// <summary>
        /// Throws before the callback runs, so the callback is never invoked.
        /// </summary>
        public void Authenticate(Action<bool> callback)
        {
            throw new NotImplementedException();
        }

        public void Authenticate(Action<bool, string> callback)
        {
            throw new NotImplementedException();
        }

        public void LoadFriends(Action<bool> callback)
        {
            throw new NotImplementedException();
        }
    }
}
