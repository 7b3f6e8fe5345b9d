/*
 * Wraps a Steam leaderboard handle for Unity's ILeaderboard interface. SetSteamLeaderboard should
 * be called before id or title are read, since both are derived from the stored handle. The
 * loading flag is plain state that callers set and read.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Steamworks;

namespace SteamworksSocial
{
    // title is read from the Steam leaderboard name
    internal class SteamworksLeaderboard : ILeaderboard
    {
        /// <summary>
        /// Holds the default zero handle until SetSteamLeaderboard runs.
        /// </summary>
        private SteamLeaderboard_t m_steamLB;
        private bool m_isLoading;
        private SteamworksScore[] m_scores;

        public void SetSteamLeaderboard(SteamLeaderboard_t toSet)
        {
            m_steamLB = toSet;
        }

        public string id
        {
            // The id is the handle's string form, so it changes only through SetSteamLeaderboard.
            get { return m_steamLB.ToString(); }
            set { throw new System.NotImplementedException(); }
        }

        public bool loading
        {
            get { return m_isLoading; }
            set { m_isLoading = value; }
        }

        public IScore localUserScore
        {
            get { throw new System.NotImplementedException(); }
        }

        public uint maxRange
        {
            get { throw new System.NotImplementedException(); }
        }

        public UnityEngine.SocialPlatforms.Range range
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        public IScore[] scores
        {
            get { throw new System.NotImplementedException(); }
        }

        public TimeScope timeScope
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        public string title
        {
            // Title lookup asks Steam for the name of the leaderboard behind this handle.
            get { return SteamUserStats.GetLeaderboardName(m_steamLB); }
        }

        public UserScope userScope
        {
            get { throw new System.NotImplementedException(); }
            set { throw new System.NotImplementedException(); }
        }

        public void LoadScores(Action<bool> callback)
        {
            throw new System.NotImplementedException();
        }

        public void SetUserFilter(string[] userIDs)
        {
            throw new System.NotImplementedException();
        }
    }
}
