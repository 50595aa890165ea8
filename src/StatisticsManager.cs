using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

namespace BrariRa.Pong
{
    /// <summary>
    /// This class tallies up the the game statistics for the players and generates
    /// a set of trophies. It is a singleton.
    /// </summary>
    public class StatisticsManager
    {
        // singleton
        public static StatisticsManager Instance;

        public class PerPlayerStatistic
        {
            public int numTimesKilled;                                                                                                                                                                                                                                                                 
            public int numPlayersKilled;
            public int numPlayersHit;
            public int numTimesHit;
            public int numTimesRevived;
            public int numPowerupsCollected;
            public int numBallsExploded;
            public int numSuicide;
            public int numTimesHitWhileGravity;
            public TimeSpan usingGravityTime;
            public bool cheater;

            public PerPlayerStatistic()
            {
                numPlayersHit = 0;
                numPlayersKilled = 0;
                numPowerupsCollected = 0;
                numTimesHit = 0;
                numTimesKilled = 0;
                numTimesRevived = 0;
                numBallsExploded = 0;
                numSuicide = 0;
                numTimesHitWhileGravity = 0;
                usingGravityTime = TimeSpan.Zero;
                cheater = false;
            }
        }

        /// <summary>
        /// Empty static constructor; Instance stays null until Initialize is called, so any use
        /// before it throws.
        /// </summary>
        static StatisticsManager()
        {
        }
        // the player level statistics
        public Dictionary<PlayerIndex, PerPlayerStatistic> playerStatistics;
        public readonly Dictionary<string, Sprite> TrophySprites;
        
        /// <summary>
        /// Called before using it, it does the initialization.
        /// </summary>
        public static void Initialize(Game game)
        {
            // Every call builds a new manager with its own content manager and reloads all badge
            // sprites, discarding prior stats.
            Instance = new StatisticsManager(game);
        }


        #region Non-singleton part

        private ContentManager content;
        private Game game;
         // total game time
        public TimeSpan totalGameTime;

        private StatisticsManager(Game game)
        {
            this.game = game;

            playerStatistics = new Dictionary<PlayerIndex, PerPlayerStatistic>();

            totalGameTime = TimeSpan.Zero;

            // A private content manager, so the badge textures have their own lifetime apart from
            // the game's shared content.
            content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);

            Sprite assassinSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "assassin_badge"), content);
            Sprite destroyerOfBallsSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "ball crusher_badge"), content);
            Sprite brariRaSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "brarira_badge"), content);
            Sprite heroSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "an hero_badge"), content);
            Sprite destroyerofPlanetsSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "dominator_badge"), content);
            Sprite raptorJesusSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "phoenix_badge"), content);
            Sprite punchingBagSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "punching bag_badge"), content);
            Sprite planetSmasherSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "planet smasher_badge"), content);
            Sprite gravityWhoreSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "black hole_badge"), content);
            Sprite hitmanSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "hitman_badge"), content);
            Sprite pacifistSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "pacifist_badge"), content);
            Sprite cheaterSprite = SpriteMetaData.LoadSprite(new SpriteMetaData(SpriteType.Static, "cheater_badge"), content);

            // Keys here must match the strings GetPlayerTrophy returns exactly, since callers look
            // badges up by that name.
            TrophySprites = new Dictionary<string, Sprite>();
            TrophySprites.Add("Planet Smasher", planetSmasherSprite);
            TrophySprites.Add("Assassin", assassinSprite);
            TrophySprites.Add("Gravity Whore", gravityWhoreSprite);
            TrophySprites.Add("Punching Bag", punchingBagSprite);
            TrophySprites.Add("Hitman", hitmanSprite);
            TrophySprites.Add("Destroyer of Balls", destroyerOfBallsSprite);
            TrophySprites.Add("Raptor Jesus", raptorJesusSprite);
            TrophySprites.Add("An Hero", heroSprite);
            TrophySprites.Add("Destroyer of Planets", destroyerofPlanetsSprite);
            TrophySprites.Add("BrariRa", brariRaSprite);
            TrophySprites.Add("Pacifist", pacifistSprite);
            TrophySprites.Add("Cheater", cheaterSprite);
        
        }

        /// <summary>
        /// Only human players get a statistics entry; calling twice with the same player index
        /// throws on the duplicate key.
        /// </summary>
        public void AddPlayers(Player[] players)
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] is HumanPlayer)
                {
                    playerStatistics.Add((players[i] as HumanPlayer).playerIndex, new PerPlayerStatistic());
                }
            }
        }
        /// <summary>
        /// Get the trophies as a map.
        /// </summary>
        /// <returns>a couple of player index and theire trophy-type</returns>
        public Dictionary<PlayerIndex, string> GetTrophies()
        {
            // Keys are copied to a list first, so the result holds one trophy per tracked human
            // player and is empty when none were added.
            List<PlayerIndex> playerIndices = new List<PlayerIndex>(playerStatistics.Keys);
            
            Dictionary<PlayerIndex , string> trophies= new Dictionary<PlayerIndex,string>(playerIndices.Count);
            
            foreach (PlayerIndex index in playerIndices)
            {
                trophies.Add(index, GetPlayerTrophy(index));
            }

            return trophies;
        }


        /// <summary>
        /// For a particular player, get his trophy type.
        /// </summary>
        /// <param name="playerIndex">the index of the player we want to get the trophy for</param>
        /// <returns>the trophy-type</returns>
        private string GetPlayerTrophy(PlayerIndex playerIndex) // based on playerStatistics
        {

            // create a map with key=trophy key and value=score
            Dictionary<String, int> trophiesMap = new Dictionary<string, int>();

           
            // check planet smasher
            if (playerStatistics[playerIndex].numPlayersKilled >= 4)
            {
                // Score is kills minus 2, e.g. 5 kills gives 3; only one of Planet Smasher and
                // Assassin can be added because of the else.
                trophiesMap.Add("Planet Smasher", playerStatistics[playerIndex].numPlayersKilled - 2);
            }
            // check assassin
            else if (playerStatistics[playerIndex].numPlayersKilled >= 2)
            {
                trophiesMap.Add("Assassin", playerStatistics[playerIndex].numPlayersKilled - 2);
            }

            // check gravity whore
            if (playerStatistics[playerIndex].usingGravityTime.TotalSeconds / totalGameTime.TotalSeconds >= 0.5)
            {
                // Score counts tenths above half, e.g. 0.78 of the match under gravity gives
                // (0.78-0.5)/0.1 = 2 after truncation. If totalGameTime is zero the ratio is
                // infinite or NaN in double arithmetic, not an exception.
                trophiesMap.Add("Gravity Whore", (int)(((playerStatistics[playerIndex].usingGravityTime.TotalSeconds / totalGameTime.TotalSeconds) - 0.5)/0.1));
            }

            // check punching bag
            if (playerStatistics[playerIndex].numTimesHit >= 4)
            {
                trophiesMap.Add("Punching Bag", playerStatistics[playerIndex].numTimesHit - 4);
            }
            // check hitman
            if (playerStatistics[playerIndex].numPlayersHit >= 5)
            {
                // Integer division: 9 hits gives (9-5)/2 = 2, and 5 or 6 hits give 0.
                trophiesMap.Add("Hitman", (playerStatistics[playerIndex].numPlayersHit - 5)/2);
            }
            
            // check destroyer of balls
            if (playerStatistics[playerIndex].numBallsExploded >= 3)
            {
                trophiesMap.Add("Destroyer of Balls", playerStatistics[playerIndex].numBallsExploded - 3);
            }
            
            // check an hero
            if (playerStatistics[playerIndex].numSuicide >= 3 || playerStatistics[playerIndex].numTimesHitWhileGravity >= 3)
            {
                // Only the gravity term is halved, since division binds tighter than addition: 5
                // suicides and 7 gravity hits give 2 + 4/2 = 4.
                trophiesMap.Add("An Hero", Math.Max(playerStatistics[playerIndex].numSuicide-3, 0) + Math.Max(playerStatistics[playerIndex].numTimesHitWhileGravity - 3, 0) / 2);
            }
            // check cheater
            if(playerStatistics[playerIndex].cheater)
            {
                // Cheater overrides every other trophy, so it is checked before the special rules
                // and the scoring.
                return "Cheater";
            }

            // some one killed 3+ , never been hit : BrariRa
            // some one killed 3+ , never been killed : Destroyer of Planets
            // some one been killed 4+ times, resurrected after each time : Raptor Jesus
            if (playerStatistics[playerIndex].numPlayersKilled >= 3 && playerStatistics[playerIndex].numTimesHit == 0)
            {
                // These special trophies win outright regardless of scores, in this order;
                // BrariRa beats Destroyer of Planets when both apply.
                return "BrariRa";
            }
            else if (playerStatistics[playerIndex].numPlayersKilled >= 3 && playerStatistics[playerIndex].numTimesKilled == 0)
            {
                return "Destroyer of Planets";
            }
            else if (playerStatistics[playerIndex].numTimesRevived >= 4)
            {
                return "Raptor Jesus";
            }

            // there are no more rules, return the trophy with the biggest score
            KeyValuePair<string, int> maxTrophy = new KeyValuePair<string, int>("NULL", -1);
            // Scores can be zero, so the first entry is taken whenever the running best is still
            // negative; ties keep the one met first in dictionary order.
            foreach (KeyValuePair<string, int> pair in trophiesMap)
            {
                if (maxTrophy.Value < 0)
                {
                    maxTrophy = pair;
                }
                else
                {
                    if (pair.Value > maxTrophy.Value)
                    {
                        maxTrophy = pair;
                    }
                }

            }

            // no points in  awarding max trophy
            if (maxTrophy.Value < 0)
            {
                // Reached only when no threshold was met, because every added score is zero or
                // more.
                return "Pacifist";
            }
            else
            {
                return maxTrophy.Key;
            }
        }

        /// <summary>
        /// Clears the status of the manager.
        /// </summary>
        public void ClearStats()
        {
            // Replaces the singleton rather than resetting it, so references to the old Instance
            // keep stale stats. The old badge textures are unloaded first; the new manager loads
            // its own.
            content.Unload();
            Initialize(game);
        }

        #endregion
    }
}
