/*
 * Adapts one Steam achievement to Unity's IAchievement interface, reading the hidden flag from
 * Steam and pushing unlocks and stat updates back through SteamUserStats. Progress comes from a
 * stat expression: SetProgressStat must run first, pre-parsing the expression into tokens that
 * StoreProgress later evaluates, rounds, writes to the named stat and stores. ReportProgress
 * chains StoreProgress with Steam's progress notification against m_maxProgress, while setting
 * percentCompleted to 100 or more unlocks the achievement outright.
 */
using System;
using UnityEngine;
using Parse_;
using UnityEngine.SocialPlatforms;
using Steamworks; 

namespace SteamworksSocial
{
    public class SteamworksAchievement : IAchievement 
    { 
        private bool m_completed; 
        private string m_achievementID;
        private uint m_maxProgress = uint.MaxValue; // same as UInt32.MaxValue, Steam can't have a negative max
        private double m_progress = 0;
        private string m_progressStat;
        private string[] m_tokens;
        /// <summary>
        /// Holds file time zero until UpdateReportDate records a real report time.
        /// </summary>
        private DateTime m_lastRecievedDate = DateTime.FromFileTimeUtc(0);

        public bool completed
        {
            get { return m_completed; }
            set { m_completed = value; }
        }

        public bool hidden
        {
            get 
            {
                return SteamUserStats.GetAchievementDisplayAttribute(m_achievementID.ToString(), "hidden") == "1";
            }
        }

        public string id
        {
            get { return m_achievementID; }
            set { m_achievementID = value; }
        }

        public DateTime lastReportedDate
        {
            get { return m_lastRecievedDate; }
        }

        public void UpdateReportDate(DateTime updatedTime)
        {
            m_lastRecievedDate = updatedTime;
        }


        public double percentCompleted
        {
            get { return m_progress; }
            set
            {
                m_progress = value;

                // Update progress
                if (m_progress >= 100)
                {
                    // Any value of 100 or above unlocks the achievement, and StoreStats commits it
                    // to Steam; lower values are only kept locally.
                    SteamUserStats.SetAchievement(m_achievementID);
                    SteamUserStats.StoreStats();
                }
            }
        }

        // Not part of normal IAchievement interface, unlocks progress method
        public void SetMaxProgress(uint maxProg)
        {
            m_maxProgress = maxProg;
        }

        // Reports progress using SteamUserStats.IndicateAchievementProgress
        public void ReportProgress(Action<bool> callback)
        {
            // Without a progress stat there is nothing to evaluate, so in this case the callback
            // is never invoked.
            if (string.IsNullOrEmpty(m_progressStat))
                return;

            uint storedProg = StoreProgress();

            // Steam receives the rounded stat as current progress and m_maxProgress as the
            // maximum, and the callback gets Steam's bool result.
            bool callbackRet = SteamUserStats.IndicateAchievementProgress(m_achievementID, storedProg, m_maxProgress);
            if (callback != null)
                callback(callbackRet);
        }

        // Sets a stat to be used for progress
        internal void SetProgressStat(string progressStat)
        {
            m_progressStat = progressStat;
            m_tokens = Parser.PreParseTokens(m_progressStat);
        }

        // Parses in tokens to calculate progress and store it then rids us of unnecessary decimals
        internal uint StoreProgress()
        {
            if (string.IsNullOrEmpty(m_progressStat))
                return 0;

            // The token expression is evaluated only while percentCompleted is positive; for
            // example, an evaluated 7.6 rounds to 8, is written to the stat as 8.0, and 8 is
            // returned.
            if (m_progress > 0)
            {
                uint storedProg = (uint)Mathf.RoundToInt((float)Parser.ParseFromTokens(m_tokens));

                SteamUserStats.SetStat(m_progressStat, (float)storedProg);
                SteamUserStats.StoreStats();

                return storedProg;
            }

            // No progress, set to 0
            SteamUserStats.SetStat(m_progressStat, 0);
            SteamUserStats.StoreStats();
            return 0;
        }
    }
}
