/*
 * Checks game rules apart from the screens: how trophies are chosen from statistics, how damage is
 * bounded, what healing does, where a paddle stops, how a ball meets a ship and caps its speed,
 * and when double damage ends. Tests that use StatisticsManager or run world updates start a main
 * menu through the shared driver and do their work inside Do; the others build a world, player or
 * ball directly and call them without the game. Trophies prepares four seated humans with fresh
 * statistics and hands them to a setter before reading the result.
 */
using System;
using System.Collections.Generic;
using BrariRa;
using BrariRa.Pong;
using Microsoft.Xna.Framework;
using Xunit;

namespace Pong.Tests
{
    [Collection("Game")]
    public class RuleTests
    {
        private readonly GameDriver driver;

        public RuleTests(GameDriver driver)
        {
            this.driver = driver;
        }

        /// <summary>
        /// Gives each of four human players the statistics that the setter writes, and returns
        /// their trophies.
        /// </summary>
        private Dictionary<PlayerIndex, string> Trophies(Action<Dictionary<PlayerIndex, StatisticsManager.PerPlayerStatistic>> set)
        {
            Dictionary<PlayerIndex, string> trophies = null;
            driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Do(() =>
            {
                PongWorld world = new PongWorld();
                // Cleared first so statistics left by earlier tests or matches do not count.
                StatisticsManager.Instance.ClearStats();
                // One human on each of the four paddles, so every PlayerIndex has an entry for the
                // setter to write.
                StatisticsManager.Instance.AddPlayers(new Player[]
                {
                    new HumanPlayer(world.BottomPaddle, Gamepad.PlayerOne, PlayerIndex.One),
                    new HumanPlayer(world.TopPaddle, Gamepad.PlayerTwo, PlayerIndex.Two),
                    new HumanPlayer(world.LeftPaddle, Gamepad.PlayerThree, PlayerIndex.Three),
                    new HumanPlayer(world.RightPaddle, Gamepad.PlayerFour, PlayerIndex.Four),
                });
                // Set before the setter runs; against 100 seconds, for example, 90 seconds of
                // gravity is nine tenths of the game.
                StatisticsManager.Instance.totalGameTime = TimeSpan.FromSeconds(100);
                set(StatisticsManager.Instance.playerStatistics);
                // Read inside Do and handed out through the captured variable.
                trophies = StatisticsManager.Instance.GetTrophies();
            });
            return trophies;
        }

        [Fact]
        public void CheaterAndTheSpecialTrophiesComeBeforeScores()
        {
            Dictionary<PlayerIndex, string> trophies = Trophies(stats =>
            {
                // Player one's three kills count for nothing once the cheater mark is set.
                stats[PlayerIndex.One].cheater = true;
                stats[PlayerIndex.One].numPlayersKilled = 3;
                stats[PlayerIndex.Two].numPlayersKilled = 3;
                stats[PlayerIndex.Three].numPlayersKilled = 3;
                stats[PlayerIndex.Three].numTimesHit = 5;
                stats[PlayerIndex.Four].numTimesRevived = 4;
                stats[PlayerIndex.Four].numTimesKilled = 4;
                stats[PlayerIndex.Four].numTimesHit = 8;
            });
            Assert.Equal("Cheater", trophies[PlayerIndex.One]);
            Assert.Equal("BrariRa", trophies[PlayerIndex.Two]);
            Assert.Equal("Destroyer of Planets", trophies[PlayerIndex.Three]);
            Assert.Equal("Raptor Jesus", trophies[PlayerIndex.Four]);
        }

        [Fact]
        public void TheHighestScoreWinsAndNoThresholdMetIsPacifist()
        {
            Dictionary<PlayerIndex, string> trophies = Trophies(stats =>
            {
                stats[PlayerIndex.One].numPlayersKilled = 5;
                stats[PlayerIndex.One].numTimesKilled = 1;
                stats[PlayerIndex.One].numTimesHit = 5;
                stats[PlayerIndex.Two].usingGravityTime = TimeSpan.FromSeconds(90);
                stats[PlayerIndex.Two].numPlayersHit = 9;
                stats[PlayerIndex.Three].numSuicide = 5;
                stats[PlayerIndex.Three].numTimesHitWhileGravity = 7;
                stats[PlayerIndex.Three].numBallsExploded = 6;
                stats[PlayerIndex.Four].numPlayersKilled = 1;
                stats[PlayerIndex.Four].numTimesHit = 3;
            });
            Assert.Equal("Planet Smasher", trophies[PlayerIndex.One]);
            Assert.Equal("Gravity Whore", trophies[PlayerIndex.Two]);
            Assert.Equal("An Hero", trophies[PlayerIndex.Three]);
            // One kill and three hits meet no threshold, so player four is a Pacifist.
            Assert.Equal("Pacifist", trophies[PlayerIndex.Four]);
        }

        [Fact]
        public void DamageBelowZeroTakesOnlyAResetAndReadsAsZero()
        {
            PongWorld world = new PongWorld();
            ComputerPlayer player = new ComputerPlayer(world.LeftPaddle, world);
            player.Damage = -1;
            // A value below zero reads as 0.
            Assert.Equal(0, player.Damage);
            player.Damage = 1;
            // From below zero only a reset to 0 is taken, so setting 1 still reads 0.
            Assert.Equal(0, player.Damage);
            player.Damage = 0;
            player.Damage = 2;
            // After that reset ordinary values are taken again.
            Assert.Equal(2, player.Damage);
        }

        [Fact]
        public void HealingRevivesAKnockedOutPlayerAndLeavesAnUnhurtOneAlone()
        {
            driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Do(() =>
            {
                PongWorld world = new PongWorld();
                HumanPlayer knockedOut = new HumanPlayer(world.BottomPaddle, Gamepad.PlayerOne, PlayerIndex.One);
                ComputerPlayer unhurt = new ComputerPlayer(world.TopPaddle, world);
                StatisticsManager.Instance.ClearStats();
                StatisticsManager.Instance.AddPlayers(new Player[] { knockedOut, unhurt });
                // DamageMax puts the first player out before the heals.
                knockedOut.Damage = PlayingState.DamageMax;
                Player[] players = { knockedOut, unhurt };
                Rectangle area = new Rectangle(0, 0, 576, 576);
                List<OneTimeAnimation> animations = new List<OneTimeAnimation>();
                // Ball, damage table and sprite table are passed as null here.
                new HealPowerUp(Vector2.Zero, Vector2.Zero, 0, 0).Activate(world, area, players, knockedOut, null, null, null, animations);
                new HealPowerUp(Vector2.Zero, Vector2.Zero, 0, 0).Activate(world, area, players, unhurt, null, null, null, animations);
                // Healing a player at DamageMax takes one point off and counts one revival; the
                // second heal leaves the unhurt computer at 0.
                Assert.Equal(PlayingState.DamageMax - 1, knockedOut.Damage);
                Assert.Equal(1, StatisticsManager.Instance.playerStatistics[PlayerIndex.One].numTimesRevived);
                Assert.Equal(0, unhurt.Damage);
            });
        }

        [Fact]
        public void APaddleStopsATenthFromEitherEnd()
        {
            PongWorld world = new PongWorld();
            Paddle paddle = world.BottomPaddle;
            // From x 0.15 moving left, the ship is put back at 0.2 and stopped.
            paddle.Position = new Vector2(0.15f, paddle.Position.Y);
            paddle.SetVelocity(-1);
            Assert.Equal(0.2f, paddle.Position.X, 4);
            Assert.Equal(Vector2.Zero, paddle.Velocity);

            paddle.Expand();
            paddle.Position = new Vector2(0.85f, paddle.Position.Y);
            paddle.SetVelocity(1);
            // The longer ship moving right stops with its centre at 0.9 less half its length, so
            // its right end sits at 0.9.
            Assert.Equal(0.9f - Paddle.ExtendedLength / 2, paddle.Position.X, 4);

            paddle.Position = new Vector2(0.5f, paddle.Position.Y);
            // Within bounds the speed is kept as given, all along x for the bottom ship.
            paddle.SetVelocity(0.5f);
            Assert.Equal(new Vector2(0.5f, 0), paddle.Velocity);
        }

        [Fact]
        public void ABallMeetsAShipItOverlapsWithTheirEdgesLinedUp()
        {
            driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Do(() =>
            {
                // Coming down the left edge onto the left ship, their left edges at the same x.
                PongWorld world = new PongWorld();
                // A ball of size 0.1 at x 0.05 heading down the left edge, with a left edge lined
                // up with the left ship's.
                Ball ball = new Ball(new Vector2(0.05f, 0.38f), new Vector2(0, 0.5f), 0.1f);
                world.Balls.Add(ball);
                // One 10 ms update must bounce it up and hand it to the left ship.
                world.Update(new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(10)));
                Assert.True(ball.Velocity.Y < 0);
                Assert.Same(world.LeftPaddle, ball.Owner);
            });
            Assert.True(new RectangleF(0, 0, 1, 1).Intersects(new RectangleF(0.25f, 0.25f, 0.5f, 0.5f)));
            // Rectangles that only share an edge, here x 1, do not count as meeting.
            Assert.False(new RectangleF(0, 0, 1, 1).Intersects(new RectangleF(1, 0, 1, 1)));
        }

        [Fact]
        public void ABallIsOverTopSpeedOnlyInTheUpdateThatFindsIt()
        {
            Ball ball = new Ball(new Vector2(0.5f), new Vector2(3, 0), 0.1f);
            GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(10));
            // Speed 3 is cut to 2.5 and the update sets the flag.
            ball.Update(frame);
            Assert.True(ball.HitMaxVelocity);
            Assert.Equal(2.5f, ball.Velocity.Length(), 4);
            ball.Velocity = new Vector2(0.5f, 0);
            ball.Update(frame);
            // At speed 0.5 the next update clears the flag again.
            Assert.False(ball.HitMaxVelocity);
        }

        [Fact]
        public void DoubleDamageEndsOnlyWhenItsOwnBallLeavesTheField()
        {
            driver.Start(() => new MainMenuState(null, driver.Game));
            driver.Do(() =>
            {
                PongWorld world = new PongWorld();
                world.AddBall();
                world.AddBall();
                Ball doubled = world.Balls[0], other = world.Balls[1];
                Dictionary<Ball, int> damage = new Dictionary<Ball, int> { { doubled, 1 }, { other, 1 } };
                DoubleDamagePowerUp powerUp = new DoubleDamagePowerUp(Vector2.Zero, Vector2.Zero, 0, 0);
                int ended = 0;
                powerUp.Deactivated += (sender, args) => ended++;
                // The power-up goes on the first ball only, doubling its entry from 1 to 2.
                powerUp.Activate(world, Rectangle.Empty, new Player[0], null, doubled, damage, new Dictionary<PhysicalObject, Sprite>(), null);
                Assert.Equal(2, damage[doubled]);

                GameTime frame = new GameTime(TimeSpan.Zero, TimeSpan.FromMilliseconds(10));
                other.Position = new Vector2(-0.5f, 0.5f);
                // The other ball leaving off the left edge must not end the power-up.
                world.Update(frame);
                Assert.Equal(0, ended);
                doubled.Position = new Vector2(1.5f, 0.5f);
                world.Update(frame);
                // The doubled ball leaving off the right edge ends it exactly once.
                Assert.Equal(1, ended);
            });
        }
    }
}
