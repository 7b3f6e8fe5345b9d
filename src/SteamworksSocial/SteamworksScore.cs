/*
 * Gives the Steam social layer a type that matches Unity's IScore interface; each of its members
 * raises NotImplementedException when used.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Steamworks;

namespace SteamworksSocial
{
    internal class SteamworksScore : IScore
    {
        public DateTime date
        {
            get { throw new System.NotImplementedException(); }
        }

        public string formattedValue
        {
            get { throw new System.NotImplementedException(); }
        }

        public string leaderboardID
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        public int rank
        {
            get { throw new System.NotImplementedException(); }
        }

        public string userID
        {
            get { throw new System.NotImplementedException(); }
        }

        public long value
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        public void ReportScore(Action<bool> callback)
        {
            throw new System.NotImplementedException();
        }
    }
}
