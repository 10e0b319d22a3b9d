using System.Collections.Generic;

using GameFramework.States;
using GameFramework.Objects.Agents;

namespace GameFramework.Multiplayer
{
    /// <summary>
    /// Deathmatch played by teams (MultiplayerState.PlayerTeams): a kill counts for the killer
    /// and the killer's team, a kill of a teammate or of oneself counts nothing, and the first
    /// team to MaxKills wins. Players' own kills and deaths stay in Stats for the scoreboard.
    /// </summary>
    internal class TeamDeathmatch : Deathmatch
    {
        private MultiplayerState parent;

        /// <summary>
        /// Kills per team number.
        /// </summary>
        private Dictionary<int, int> teamkills = new Dictionary<int, int>();

        public TeamDeathmatch()
            : base(FindParent())
        {
            parent = FindParent();
        }

        private static MultiplayerState FindParent()
        {
            return (MultiplayerState)GameStateMachine.Instance.Find("MultiplayerState");
        }

        public override void NotifyPlayerDeath(int playernum)
        {
            PlayerAgent playerkilled = ObjectList.Instance.Players[playernum];
            Stats[playernum].Deaths++;

            // Only another player, on another team, scores.
            PlayerAgent killer = playerkilled.LastHitBy as PlayerAgent;
            int playerkilledby = killer == null ? -1 : ObjectList.Instance.PlayerIndex(killer);
            int[] teams = parent.PlayerTeams;
            bool scored = playerkilledby >= 0 && teams[playerkilledby] != teams[playernum];
            int team = scored ? teams[playerkilledby] : -1;
            if (scored)
            {
                Stats[playerkilledby].Kills++;
                teamkills[team] = (teamkills.ContainsKey(team) ? teamkills[team] : 0) + 1;
            }

            parent.NotifyPlayerDeath(playerkilled);

            if (scored && teamkills[team] >= parent.MaxKills)
                parent.NotifyPlayerWin(killer);
        }

        public override void Reset()
        {
            teamkills.Clear();
            base.Reset();
        }
    }
}
