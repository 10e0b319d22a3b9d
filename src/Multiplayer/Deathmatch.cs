/*
 * Keeps deathmatch scores for four player slots and ends the match when a player reaches the kill
 * limit. Deathmatch receives each player death. It adds a death to the victim's DeathmatchStats
 * and a kill to the player who landed the last hit. It then tells the owning MultiplayerState of
 * the death and, if the limit is reached, of a win. Each DeathmatchStats tracks totals and current
 * streaks through its property setters, and CompareTo sorts leaders first.
 */
using System;

using GameFramework.States;
using GameFramework.Objects.Agents;

namespace GameFramework.Multiplayer
{
    internal class DeathmatchStats : IComparable
    {
        private int kills = 0;
        private int deaths = 0;
        /// <summary>
        /// Current streaks: a kill ends the death streak and a death ends the kill streak, both
        /// through the setters below.
        /// </summary>
        private int consecutivekills = 0;
        private int consecutivedeaths = 0;

        private int index;

        /// <summary>
        /// Longest finished streaks, -1 until a streak has ended; Reset puts them back to -1 but
        /// InitializeNextLevel keeps them, so they carry across levels.
        /// </summary>
        private int maxconsecutivekills = -1;
        private int maxconsecutivedeaths = -1;

        public DeathmatchStats(int ind) { index = ind; }
        public int Kills
        {
            get { return kills; }
            // Any assignment, even one that leaves the total unchanged, files the death streak
            // into maxconsecutivedeaths, clears it, and adds the change to the kill streak.
            // Example: after 2 deaths in a row, Kills++ makes maxconsecutivedeaths 2,
            // consecutivedeaths 0 and consecutivekills 1.
            set { int old = kills; kills = value; maxconsecutivedeaths = Math.Max(maxconsecutivedeaths, consecutivedeaths); consecutivedeaths = 0; consecutivekills += kills - old; }
        }
        public int Deaths
        {
            get { return deaths; }
            // Mirror of Kills: a death closes the kill streak into maxconsecutivekills and extends
            // the death streak by the change.
            set { int old = deaths; deaths = value; maxconsecutivekills = Math.Max(maxconsecutivekills, consecutivekills); consecutivekills = 0; consecutivedeaths += deaths - old; }
        }
        public float KillRatio
        {
            // Float division: with zero deaths this is positive infinity, or NaN when kills are
            // also zero.
            get { return (float)Kills / (float)Deaths; }
        }
        public int ConsecutiveKills
        {
            get { return consecutivekills; }
        }
        public int ConsecutiveDeaths
        {
            get { return consecutivedeaths; }
        }

        public int Index
        {
            get { return index; }
        }


        public void Reset()
        {
            kills = 0;
            deaths = 0;

            consecutivedeaths = 0;
            consecutivekills = 0;

            maxconsecutivekills = -1;
            maxconsecutivedeaths = -1;
        }

        public void InitializeNextLevel()
        {
            kills = 0;
            deaths = 0;

            consecutivedeaths = 0;
            consecutivekills = 0;
        }

        /// <summary>
        /// Sorts leaders first: more kills, then fewer deaths, then a longer current kill streak.
        /// Example: 5 kills and 2 deaths against 5 kills and 3 deaths gives -1, so this entry comes
        /// first. obj must be a non-null DeathmatchStats, or the cast or the property read throws.
        /// </summary>
        public int CompareTo(Object obj)
        {
            DeathmatchStats a = (DeathmatchStats)obj;
            int ret;

            //Less kills goes last, that is why comparison is reversed.
            
            ret = (a.Kills).CompareTo(Kills);
            if (ret == 0)
            {
                ret = Deaths.CompareTo(a.Deaths);
                if (ret == 0)
                    ret = (a.ConsecutiveKills).CompareTo(ConsecutiveKills);
            }
            return ret;
        }
    }

    //Abstraction, allows multiple modes without changing the MultiplayerState class too much
    internal class MultiplayerGameType
    {
        public MultiplayerGameType() { }

        public virtual void NotifyPlayerDeath(int playernum) { }
        public virtual void Reset() { }
    }
 
    internal class Deathmatch : MultiplayerGameType
    {
        private MultiplayerState parent;

        /// <summary>
        /// Indexed by zero-based player number; each entry's Index is that number plus one.
        /// </summary>
        private DeathmatchStats[] stats = new DeathmatchStats[4];
        private DeathmatchStats[] cumulativestats = new DeathmatchStats[4];

        public DeathmatchStats[] Stats
        {
            get { return stats; }
        }

        private int numrounds; //How many levels this game will involve

        public int NumRounds
        {
            get { return numrounds; }
            set { numrounds = value; }
        }

        public Deathmatch(MultiplayerState parentstate)
        {
            parent = parentstate;
            for (int i = 0; i < stats.Length; i++)
                stats[i] = new DeathmatchStats(i + 1);
        }

        public override void NotifyPlayerDeath(int playernum)
        {
            base.NotifyPlayerDeath(playernum);

            PlayerAgent playerkilled = ObjectList.Instance.Players[playernum];

            // Deaths++ goes through the setter, so the victim's kill streak ends here.
            stats[playernum].Deaths++;

            // Only a player's last hit credits a kill: a death by an enemy counts as a death alone.
            PlayerAgent killer = playerkilled.LastHitBy as PlayerAgent;
            int playerkilledby = ObjectList.Instance.PlayerIndex(killer);
            // A negative index gives no kill credit and skips the win check below.
            if (playerkilledby >= 0)
                stats[playerkilledby].Kills++;

            // The parent hears of the death before any win, so a winning kill is still reported as
            // a death first.
            parent.NotifyPlayerDeath(playerkilled);

            // Compares the killer's kills for the current level, not a match total, against the
            // parent's limit.
            if (playerkilledby >= 0 && stats[playerkilledby].Kills >= parent.MaxKills)
                parent.NotifyPlayerWin(killer);
        }

        public override void Reset()
        {
            foreach (DeathmatchStats stat in stats)
                stat.Reset();

            base.Reset();
        }
    }

}
