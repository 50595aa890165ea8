using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace BrariRa.Pong
{
    /// <summary>
    /// Title menu with Play, Instructions, Credits and Quit. Purchase is added as a fifth option
    /// only in trial mode.
    /// </summary>
    public class MainMenuState : GameState
    {

        #region MainMenuState Variables

        /// <summary>
        /// The order here must match the menu order, because currentChoice is cast straight to this
        /// enum.
        /// </summary>
        private enum MenuChoice {
            Play,
            Instructions,
            Credits,
            Quit,
            BuyFullVersion
        };

        //Needed to make new states and things
        private Game game;
        private ContentManager content;

        //Menu variables
        private Sprite backgroundSprite;
        private SpriteBatch spriteBatch;
        //This one's only a strings, and two references to the same vector because
        //the measurestring is really expensive, and we have to do it every time
        //we want to change which size the particular menu string needs to use
        //(when it's selected and when it isn't)
        private Dictionary<MenuChoice, String> menuStrings;
        private Dictionary<MenuChoice, Vector2> menuSpriteLocations;
        private Dictionary<MenuChoice, Vector2> menuSpriteOrigins;
        private Dictionary<MenuChoice, Vector2> largeMenuSpriteOrigins;
        private MenuInputAll input;

        //Number of choices in the main menu (in menuChoice enum)
        //(trial mode changes this)
        private int numChoices = 4;
        //The scale of the menu items when they aren't selected
        private float regFontScale = 1f;
        //The scale of the menu item when it's the currently selected one.
        private float largeFontScale = 1f;

        //Current Menu Choice
        private int currentChoice = 0;

        //The rectangle that represents the view area of the screen
        private Rectangle viewRect;

        //We don't want to include any menus until everything is done loading
        //for very last load time. (actually, this might make it too slow to go in)
        private bool hasLoaded = false;

        //Font, and font2 are used to easily swap between two fonts for the selected
        //menu items. (Don't set in code, you have to alter the .spriteFont file directly)
        private SpriteFont spriteFont;
        private SpriteFont spriteFontL;

        // Used to disable controller input for a period of time
        TimeSpan elapsedTime = TimeSpan.Zero;
        readonly TimeSpan waitPeriod = new TimeSpan(0, 0, 3);

        #endregion

        public MainMenuState(GameState parentState, Game game) : base(parentState) {
            this.game = game;
            content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);

            spriteBatch = new SpriteBatch(game.GraphicsDevice);
            

            //We don't have to add scale as a multiplier because we factor this in
            //when we do the inital render
            //measurestring returns float precision, so will the position vector.
            //Position is dependent on where we want to draw the text, so
            //measurestring will have to have access to the SpriteFont object
            viewRect = new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height);
            menuStrings = new Dictionary<MenuChoice, String>(numChoices);
            menuSpriteLocations = new Dictionary<MenuChoice, Vector2>(numChoices);
            menuSpriteOrigins = new Dictionary<MenuChoice, Vector2>(numChoices);
            largeMenuSpriteOrigins = new Dictionary<MenuChoice, Vector2>(numChoices);
            spriteFont = content.Load<SpriteFont>("Go3Regular");
            spriteFontL = content.Load<SpriteFont>("Go3Large");
            
            //We need the font sizes to vary based on the screen size
            regFontScale = (Globals.RegularFontSize * game.GraphicsDevice.Viewport.Height) / spriteFont.MeasureString("I").Y;
            
            largeFontScale = (Globals.LargeFontSize * game.GraphicsDevice.Viewport.Height) / spriteFontL.MeasureString("I").Y;
            backgroundSprite = new StaticSprite(content.Load<Texture2D>("TitleScreen"));
            BuildMenu();

            input = new MenuInputAll();
        }
                
        /// <summary>
        /// Creates all the MainMenu SpriteFonts and calculates sizes and positions.
        /// </summary>
        private void BuildMenu() {
            int centerX = viewRect.Width / 2;
            int centerY = viewRect.Height / 2;

            // Trial mode uses a smaller gap so the fifth item still fits. On a 720 px screen the
            // gap is 72 px instead of 90 px.
            int buffer = viewRect.Height / ((Guide.IsTrialMode)? 10 : 8);

            menuStrings[MenuChoice.Play] = "Play";
            // Play sits at the screen center, and each following item is one gap lower.
            menuSpriteLocations[MenuChoice.Play] = new Vector2(centerX, centerY);
            // Half the measured size is used as the draw origin, which centers the text on its
            // location.
            menuSpriteOrigins[MenuChoice.Play] = spriteFont.MeasureString(menuStrings[MenuChoice.Play]) / (2);
            largeMenuSpriteOrigins[MenuChoice.Play] = spriteFontL.MeasureString(menuStrings[MenuChoice.Play]) / (2);

            menuStrings[MenuChoice.Instructions] = "Instructions";
            menuSpriteLocations[MenuChoice.Instructions] = new Vector2(centerX, buffer + centerY);
            menuSpriteOrigins[MenuChoice.Instructions] = spriteFont.MeasureString(menuStrings[MenuChoice.Instructions]) / (2);
            largeMenuSpriteOrigins[MenuChoice.Instructions] = spriteFontL.MeasureString(menuStrings[MenuChoice.Instructions]) / (2);

            menuStrings[MenuChoice.Credits] = "Credits";
            menuSpriteLocations[MenuChoice.Credits] = new Vector2(centerX, (2*buffer) + centerY);
            menuSpriteOrigins[MenuChoice.Credits] = spriteFont.MeasureString(menuStrings[MenuChoice.Credits]) / (2);
            largeMenuSpriteOrigins[MenuChoice.Credits] = spriteFontL.MeasureString(menuStrings[MenuChoice.Credits]) / (2);

            menuStrings[MenuChoice.Quit] = "Quit";
            menuSpriteLocations[MenuChoice.Quit] = new Vector2(centerX, (3*buffer) + centerY);
            menuSpriteOrigins[MenuChoice.Quit] = spriteFont.MeasureString(menuStrings[MenuChoice.Quit]) / (2);
            largeMenuSpriteOrigins[MenuChoice.Quit] = spriteFontL.MeasureString(menuStrings[MenuChoice.Quit]) / (2);

            //Only build menu support for trial mode if we actually need it
            if (Guide.IsTrialMode) {
                menuStrings[MenuChoice.BuyFullVersion] = "Purchase Full Version";
                menuSpriteLocations[MenuChoice.BuyFullVersion] = new Vector2(centerX, (4 * buffer) + centerY);
                menuSpriteOrigins[MenuChoice.BuyFullVersion] = spriteFont.MeasureString(menuStrings[MenuChoice.BuyFullVersion]) / (2);
                largeMenuSpriteOrigins[MenuChoice.BuyFullVersion] = spriteFontL.MeasureString(menuStrings[MenuChoice.BuyFullVersion]) / (2);
                numChoices = 5;
            }

        }

        public override GameState Update(GameTime gameTime) {

            // Menu music starts on the first Update rather than in the constructor.
            if (!hasLoaded) {
                hasLoaded = true;
                SoundManager.Instance.PlayBgm(Bgm.MenuAndLobby, true);
            }

            input.Update(gameTime);
            backgroundSprite.Update(gameTime);
            if (input.MoveDown) {
                SoundManager.Instance.PlayFX(SoundFX.MenuNavigate);
                currentChoice++;
                // Navigation wraps around both ends of the list, for example from Quit down to
                // Play.
                if (currentChoice >= numChoices) {
                    currentChoice -= numChoices;
                }
            } else if (input.MoveUp) {
                SoundManager.Instance.PlayFX(SoundFX.MenuNavigate);
                currentChoice--;
                if (currentChoice < 0) {
                    currentChoice += numChoices;
                }
            } else if(input.Select) {
                SoundManager.Instance.PlayFX(SoundFX.MenuSelect);
                return DoMenuChoice((MenuChoice)currentChoice);
            }

            return this;
        }

        private GameState DoMenuChoice(MenuChoice menuChoice) {
            //find the first signed in gamer we can so we can check their purchase privileges.
            // ifb none, we can disable, whatever.
            SignedInGamer gamer = null;
            // The gamer found by this loop is not used below. If no player matches, the variable
            // ends as the last slot checked.
            for(int i = 0; i < 4; ++i) {
                gamer = Gamer.SignedInGamers[(PlayerIndex)i];
                if(gamer != null && gamer.IsSignedInToLive && gamer.Privileges.AllowPurchaseContent) {
                    break;
                }
            }

            switch (menuChoice) {
                case MenuChoice.Play:
                    return new LobbyState(this, game);                    
                case MenuChoice.Instructions:
                    return new InstructionState(this, game);                    
                case MenuChoice.Credits:
                    return new CreditState(this, game);                    
                case MenuChoice.Quit:
                    return Exit();
                case MenuChoice.BuyFullVersion:
                    // The purchase goes to the pad that pressed A this frame. If no A press is
                    // seen, nothing happens and the menu stays.
                    Gamepad gamepad = Gamepad.AnyPlayerButtonClick(Buttons.A);
                    if (gamepad != null) {
                        PlayerIndex index;
                        if (gamepad == Gamepad.PlayerOne) {
                            index = PlayerIndex.One;
                        } else if(gamepad == Gamepad.PlayerTwo) {
                            index = PlayerIndex.Two;
                        } else if(gamepad == Gamepad.PlayerThree) {
                            index = PlayerIndex.Three;
                        } else {
                            index = PlayerIndex.Four;
                        }

                        // Buying requires a Live sign-in with purchase rights. Otherwise a message
                        // box tells the player why.
                        if (Gamer.SignedInGamers[index] != null && Gamer.SignedInGamers[index].IsSignedInToLive
                            && Gamer.SignedInGamers[index].Privileges.AllowPurchaseContent) {
                            // Go to the marketplace
                            Guide.ShowMarketplace(index);
                        }
                        else
                        {
                            // Let the user know they can't buy content and remind them how to remedy the problem
                            Guide.BeginShowMessageBox(index, "Not Authorized", "You need to be signed into XBox Live and authorized to buy content to purchase this game.", new string[] { "Ok" }, 0, MessageBoxIcon.Alert, null, null);
                        }
                    }
                    break;
            }

            return this;
        }

        /// <summary>
        /// Shuts down background loading and exits the game
        /// </summary>
        /// <returns>this state</returns>
        private GameState Exit() {
            // Background loading is stopped before the game exits.
            BackgroundContentManager.Instance.Kill();
            game.Exit();
            return this;
        }
        
        /// <summary>
        /// Displays the Background if any and draws all of the options. Makes
        /// the currently selected option larger and in the awesome font.
        /// </summary>
        public override void Render() {
            spriteBatch.Begin();
            spriteBatch.Draw(backgroundSprite.Texture, viewRect, backgroundSprite.SourceRectangle, Color.White);
            // The selected item is drawn with the large font, its own origin and the large scale
            // together. Mixing these would misplace the text.
            spriteBatch.DrawString((currentChoice == (int)MenuChoice.Play) ? spriteFontL : spriteFont, menuStrings[MenuChoice.Play], menuSpriteLocations[MenuChoice.Play], Color.GhostWhite, 0, (currentChoice == (int)MenuChoice.Play) ? largeMenuSpriteOrigins[MenuChoice.Play] : menuSpriteOrigins[MenuChoice.Play], (currentChoice == (int)MenuChoice.Play) ? largeFontScale : regFontScale, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString((currentChoice == (int)MenuChoice.Instructions) ? spriteFontL : spriteFont, menuStrings[MenuChoice.Instructions], menuSpriteLocations[MenuChoice.Instructions], Color.GhostWhite, 0, (currentChoice == (int)MenuChoice.Instructions) ? largeMenuSpriteOrigins[MenuChoice.Instructions] : menuSpriteOrigins[MenuChoice.Instructions], (currentChoice == (int)MenuChoice.Instructions) ? largeFontScale : regFontScale, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString((currentChoice == (int)MenuChoice.Credits) ? spriteFontL : spriteFont, menuStrings[MenuChoice.Credits], menuSpriteLocations[MenuChoice.Credits], Color.GhostWhite, 0, (currentChoice == (int)MenuChoice.Credits) ? largeMenuSpriteOrigins[MenuChoice.Credits] : menuSpriteOrigins[MenuChoice.Credits], (currentChoice == (int)MenuChoice.Credits) ? largeFontScale : regFontScale, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString((currentChoice == (int)MenuChoice.Quit) ? spriteFontL : spriteFont, menuStrings[MenuChoice.Quit], menuSpriteLocations[MenuChoice.Quit], Color.GhostWhite, 0, (currentChoice == (int)MenuChoice.Quit) ? largeMenuSpriteOrigins[MenuChoice.Quit] : menuSpriteOrigins[MenuChoice.Quit], (currentChoice == (int)MenuChoice.Quit) ? largeFontScale : regFontScale, SpriteEffects.None, 0.5f);

            if (Guide.IsTrialMode) {
                spriteBatch.DrawString((currentChoice == (int)MenuChoice.BuyFullVersion) ? spriteFontL : spriteFont, menuStrings[MenuChoice.BuyFullVersion], menuSpriteLocations[MenuChoice.BuyFullVersion], Color.GhostWhite, 0, (currentChoice == (int)MenuChoice.BuyFullVersion) ? largeMenuSpriteOrigins[MenuChoice.BuyFullVersion] : menuSpriteOrigins[MenuChoice.BuyFullVersion], (currentChoice == (int)MenuChoice.BuyFullVersion) ? largeFontScale : regFontScale, SpriteEffects.None, 0.5f);
            }
            spriteBatch.End();
        }

        public override void Dispose() {
            content.Unload();
            spriteBatch.Dispose();
        }
    }
}
