/*
 * Shows the end-of-match screen. A headline names the last surviving player, or says nobody
 * survived. Below it, each player gets a column with a tinted paddle sprite, the player's name
 * and, for human players, a trophy sprite. The constructor does all layout once: it splits the
 * middle 80% of the viewport into equal columns and stores each player's rectangle and name
 * position, keyed by Player. Render looks those up every frame, switching the sprite batch to the
 * paddle effect for each paddle and back to the default for text. Update waits for Start or A and
 * then moves to a new lobby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrariRa.Pong
{
    public class EndState : GameState
    {
        private string message;
        private string winnerName;
        Vector2 messagePosition;
        Vector2 winnerNamePosition;
        private float regFontScale = 1f;
        SpriteFont font;
        private Game game;
        ContentManager content;
        private SpriteBatch spriteBatch;
        private Player[] players;
        /// <summary>
        /// Maps a controller index to a trophy key, which Render then looks up in trophyTexures to
        /// find the sprite to draw.
        /// </summary>
        Dictionary<PlayerIndex, string> trophies;
        Dictionary<string, Sprite> trophyTexures;
        Sprite paddleSprite;
        float scale;
        /// <summary>
        /// Per-player column rectangles built in the constructor; Render takes every drawing
        /// position from these, so every element of players needs an entry.
        /// </summary>
        Dictionary<Player, RectangleF> playerRectangles;
        Dictionary<Player, Vector2> playerNamePositions;
        /// <summary>
        /// Points at the horizontal centre of each column, 70% of the way down its height.
        /// </summary>
        Dictionary<Player, Vector2> playerTrophyOrigins;
        Effect paddleEffect;

        public EndState(GameState parentState, Game game, Player lastAlivePlayer, Player[] players) : base(parentState)
        {
            this.game = game;
            // A private ContentManager, so Dispose can unload this screen's assets without
            // touching the game's shared content.
            this.content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);
            this.spriteBatch = new SpriteBatch(game.GraphicsDevice);
            this.font = content.Load<SpriteFont>("Go3Large");
            this.players = players;
            // Scale that makes the font's line height, measured on "I", equal SmallFontSize times
            // the viewport height; used for the player names.
            scale = Globals.SmallFontSize * game.GraphicsDevice.Viewport.Height / font.MeasureString("I").Y;

            this.paddleSprite = new StaticSprite(content.Load<Texture2D>("Finished Ship Base40000"));
            this.paddleEffect = content.Load<Effect>("PaddleBias");
            playerRectangles = new Dictionary<Player, RectangleF>(players.Length);
            for (int playerIndex = 0; playerIndex < players.Length; playerIndex++)
            {
                // Example with a 1280x720 viewport at the origin and 4 players: each column is
                // 1280*0.8/4 = 256 wide and 576 tall at Y = 72; the first starts at X = 128, the
                // second at 384, and so on.
                playerRectangles.Add(players[playerIndex], new RectangleF((game.GraphicsDevice.Viewport.X + (game.GraphicsDevice.Viewport.Width * 0.1f)) + (((game.GraphicsDevice.Viewport.Width * 0.8f) / players.Length) * playerIndex),
                    game.GraphicsDevice.Viewport.Y + (game.GraphicsDevice.Viewport.Height * 0.1f), (game.GraphicsDevice.Viewport.Width * 0.8f)/players.Length, game.GraphicsDevice.Viewport.Height * 0.8f));
            }

            playerNamePositions = new Dictionary<Player, Vector2>(playerRectangles.Count);
            for (int playerRectIndex = 0; playerRectIndex < playerRectangles.Count; playerRectIndex++)
            {
                RectangleF playerRect = playerRectangles[players[playerRectIndex]];
                // Even-indexed columns put the name an eighth of the column height above its
                // centre, odd-indexed ones a sixteenth, so the names of neighbouring columns sit
                // at different heights.
                if (playerRectIndex % 2 == 0)
                {
                    playerNamePositions.Add(players[playerRectIndex], new Vector2(playerRect.X + (playerRect.Width / 2), playerRect.Y + playerRect.Height / 2 - (playerRect.Height /8)));
                }
                else
                {
                    playerNamePositions.Add(players[playerRectIndex], new Vector2(playerRect.X + (playerRect.Width / 2), playerRect.Y + playerRect.Height / 2 - (playerRect.Height / 16)));
                }
            }

            playerTrophyOrigins = new Dictionary<Player, Vector2>(playerRectangles.Count);
            for (int playerRectIndex = 0; playerRectIndex < playerRectangles.Count; playerRectIndex++)
            {
                RectangleF playerRect = playerRectangles[players[playerRectIndex]];
                playerTrophyOrigins.Add(players[playerRectIndex], new Vector2(playerRect.X +(playerRect.Width / 2), playerRect.Y + (playerRect.Height * 0.7f)));
            }

            // A null lastAlivePlayer means nobody survived: the name line stays empty and only the
            // message is shown.
            if (lastAlivePlayer == null)
            {
                winnerName = "";
                message = "Everybody died :(";
            }
            else
            {
                winnerName = lastAlivePlayer.Name;
                message = "hath wrought major pwnage";
            }
            // The scale comes from the message's own measured height, so the headline is
            // RegularFontSize times the viewport height tall; the name line reuses the same scale.
            regFontScale = Globals.RegularFontSize * game.GraphicsDevice.Viewport.Height / font.MeasureString(message).Y;

            // Both lines are centred by taking the scaled text width from the viewport width and
            // halving it; the name sits at 70% of the height and the message below it at 80%.
            winnerNamePosition = new Vector2((game.GraphicsDevice.Viewport.Width - font.MeasureString(winnerName).X * regFontScale) / 2, game.GraphicsDevice.Viewport.Height * .7f);

            messagePosition = new Vector2((game.GraphicsDevice.Viewport.Width - font.MeasureString(message).X * regFontScale) / 2, game.GraphicsDevice.Viewport.Height * .8f);
            
            // Trophy keys and sprites are read from StatisticsManager once, here; Render indexes
            // both for each human player.
            trophies = StatisticsManager.Instance.GetTrophies();
            trophyTexures = StatisticsManager.Instance.TrophySprites;
            
        }

        public override GameState Update(GameTime gameTime)
        {
            // Start or A from any controller leaves the screen; the sound effects are stopped
            // before the new lobby is returned.
            if (Gamepad.AnyPlayerButtonClick(Buttons.Start) != null || Gamepad.AnyPlayerButtonClick(Buttons.A) != null)
            {
                SoundManager.Instance.StopFX();
                return new LobbyState(ParentState, game);
            }

            return this;
        }

        public override void Render()
        {
            spriteBatch.Begin();
            spriteBatch.GraphicsDevice.Clear(Color.Black);
            spriteBatch.DrawString(font, message, messagePosition, Color.White, 0f, Vector2.Zero, regFontScale, SpriteEffects.None, 0f);

            spriteBatch.DrawString(font, winnerName, winnerNamePosition, Color.White, 0f, Vector2.Zero, regFontScale, SpriteEffects.None, 0f);
            foreach (Player player in players)
            {
                // The default batch has to end before a new one can begin with paddleEffect,
                // because the effect is set per Begin call.
                spriteBatch.End();
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, paddleEffect);
                // The shader's playerNum parameter gets 0.5 for the first paddle, 1.5 for the
                // second, 2.5 for the third, and 3.5 for the fourth or any other index.
                if (player.paddle.PlayerIndex == (int)PlayerIndex.One)
                {
                    paddleEffect.Parameters["playerNum"].SetValue(.5f);
                }
                else if (player.paddle.PlayerIndex == (int)PlayerIndex.Two)
                {
                    paddleEffect.Parameters["playerNum"].SetValue(1.5f);
                }
                else if (player.paddle.PlayerIndex == (int)PlayerIndex.Three)
                {
                    paddleEffect.Parameters["playerNum"].SetValue(2.5f);
                }
                else
                {
                    paddleEffect.Parameters["playerNum"].SetValue(3.5f);
                }
                paddleEffect.Parameters["pulse"].SetValue(.5f);
                // The paddle spans 20% to 80% of the column width, starts 30% down the column and
                // is half the column width tall, with its origin at the source's bottom-left
                // corner and the image flipped vertically.
                spriteBatch.Draw(paddleSprite.Texture, new Rectangle((int)(playerRectangles[player].X + playerRectangles[player].Width * 0.2f), (int)(playerRectangles[player].Y + playerRectangles[player].Height * 0.3f),
                    (int)(playerRectangles[player].Width * 0.6f), (int)(2*playerRectangles[player].Width /4)), paddleSprite.SourceRectangle, Color.White, 0f,
                    new Vector2(0, paddleSprite.SourceRectangle.Height), SpriteEffects.FlipVertically, 0f);
                // Returns to a default batch for the name and trophy, so they are not drawn
                // through the paddle shader.
                spriteBatch.End();
                spriteBatch.Begin();
                // Using half the measured text size as the origin centres the name on its cached
                // position.
                spriteBatch.DrawString(font, player.Name, playerNamePositions[player], Color.White, 0f, new Vector2(font.MeasureString(player.Name).X / 2, font.MeasureString(player.Name).Y / 2), scale, SpriteEffects.None, 0f);

                // Only human players get a trophy. The lookup runs from controller index to trophy
                // key to sprite, and a Dictionary indexer throws if either key is absent.
                HumanPlayer humanPlayer = player as HumanPlayer;
                if (humanPlayer != null)
                {
                    Sprite trophySprite = trophyTexures[trophies[humanPlayer.playerIndex]];
                    spriteBatch.Draw(trophySprite.Texture, new Rectangle((int)(playerRectangles[player].X + playerRectangles[player].Width * 0.05f), (int)(playerRectangles[player].Y + playerRectangles[player].Height * 0.55f),
                        (int)(playerRectangles[player].Width * .9), (int)(playerRectangles[player].Width * .25)), trophySprite.SourceRectangle, Color.White);
                }
            }
            // Closes the default batch opened last inside the loop, or the first one when players
            // is empty.
            spriteBatch.End();
        }

        /// <summary>
        /// Unloads only the assets loaded through this screen's own ContentManager, then releases
        /// its sprite batch.
        /// </summary>
        public override void Dispose()
        {
            content.Unload();
            spriteBatch.Dispose();
        }
    }
}
