/*
 * Title screen that runs a demo assembly loaded from Start.mac, pulses a "Press Start" prompt, and
 * scrolls the title over an animated belt. Initialize must run before Update or Draw, since the
 * fonts, textures and assembly are created there. A Start press on any of the four gamepads picks
 * the current player, calls Player.Initialize and begins a fade to black. When the fade reaches
 * zero and Player.IsReady, the screen loads the player, removes itself and builds the main menu.
 * In trial mode, when a purchase is possible, a TrialMenu is stacked over it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace AssemblyLine
{
    class StartScreen : Managers.Screen
    {
        /// <summary>
        /// Runs from 100 down to 0 during the fade. Draw turns it into the alpha of the black
        /// overlay.
        /// </summary>
        float OpacityPercent = 100.0f;
        /// <summary>
        /// Green channel of the prompt colour (255, g, 0). It swings between yellow at 255 and red
        /// at 0.
        /// </summary>
        float TextColor = 255.0f;
        /// <summary>
        /// The amount of time it should take to go from one color extreme to another
        /// </summary>
        float TextTiming = 1000.0f;
        /// <summary>
        /// The millisecond amount we should show the start screen before fading
        /// </summary>
        float showmilliseconds = 3000.0f;
        public float ShowMilliseconds
        {
            // Scales with the remaining opacity. At 50% opacity and 3000 ms this gives 1500, the
            // time left in the fade.
            get { return (showmilliseconds / 100.0f) * OpacityPercent; }
            // Assigning a duration also starts the fade.
            set
            {
                showmilliseconds = value;
                Fading = true;
            }
        }
        bool Fading = false;
        /// <summary>
        /// 0 while TextColor is falling, 1 while it is rising.
        /// </summary>
        int TextDirection = 0;
        /// <summary>
        /// X of the scrolling title. Initialize starts it a full title width left of the screen so
        /// it slides in.
        /// </summary>
        int TextPos = -150;
        Texture2D Start;
        SpriteFont fnt;
        int AnimFrame = 0;
        Texture2D BeltGraph;
        /// <summary>
        /// Milliseconds gathered toward the next 50 ms belt and scroll step.
        /// </summary>
        int cumElapsed;
        Assembly assembly;

        public void Initialize()
        {
            Microsoft.Xna.Framework.Content.ContentManager c = Managers.ScreenManager.game.Content;
            Start = c.Load<Texture2D>("ScreenImages/PressStart");
            fnt = c.Load<SpriteFont>("Fonts/Augustus24");
            BeltGraph = Managers.PictureManager.GetPicture("ShortBelt");

            Vector2 size = fnt.MeasureString("Assembly Line");
            TextPos = (int)(-size.X);
            
            // import the basic assembly line demo stuff.
            assembly = new Assembly();
            assembly.Position = new Vector2(280, 148);
            assembly.LoadMachine("Content/Levels/Machines/Start.mac");
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            Rectangle safesize = Managers.ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
            // Places the music notification 25 pixels above the bottom of the title-safe area.
            Managers.MusicManager.NotifyPosition = new Vector2(640, safesize.Bottom - 25);

            assembly.Start();
            assembly.Update(gameTime);

            if (TextDirection == 0)
            {
                // The rate is 255/TextTiming per millisecond. With 1000 ms, a 16 ms frame lowers
                // the value by about 4.1, so one full swing takes one second.
                TextColor -= (255.0f / TextTiming) * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (TextColor <= 0)
                {
                    TextColor = 0;
                    TextDirection = 1;
                }
            }
            else
            {
                TextColor += (255.0f / TextTiming) * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (TextColor >= 255.0)
                {
                    TextColor = 255.0f;
                    TextDirection = 0;
                }
            }

            // Uses the integer Milliseconds part of the elapsed time. Every 50 ms the belt
            // advances one of four frames and the title moves 2 pixels, about 40 pixels per
            // second. Resetting to 0 drops any time past 50.
            cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (cumElapsed >= 50)
            {
                AnimFrame = ++AnimFrame % 4;
                cumElapsed = 0;
                TextPos += 2;
                // Once the title passes the display-mode width, it wraps back to start off the
                // left edge.
                if ( TextPos > Managers.ScreenManager.graphicsDevice.DisplayMode.Width )
                    TextPos = (int)(-fnt.MeasureString("Assembly Line").X);
            }

            if (!Fading)
            {
                // All four pads are polled. If several press Start in the same frame, the last one
                // becomes CurrentPlayer and Player.Initialize runs once per press.
                for(PlayerIndex i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                    if (Managers.ScreenManager.inputManager.GPPressed(i, Buttons.Start))
                    {
                        Managers.ScreenManager.inputManager.CurrentPlayer = i;
                        Player.Initialize();
                        Fading = true;
                    }
            }
            else
            {
                // With 3000 ms, a 16 ms frame lowers the opacity by about 0.53, so the full fade
                // takes three seconds.
                OpacityPercent -= (100.0f / showmilliseconds) * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (OpacityPercent < 0)
                    OpacityPercent = 0;

                // The screen stays fully black until Player.IsReady is true.
                if (OpacityPercent <= 0 && Player.IsReady)
                {
                    Player.Load();

                    Managers.ScreenManager.RemoveScreen(this);
                    Managers.SoundManager.StopAll();
                    assembly.Reset();

                    // create the main menu
                    MainMenu men = new MainMenu();
                    men.DrawScreen = true;
                    men.IsActive = true;
                    // The fonts and colours are set before CenterTitle and SetUpItems, because
                    // CenterTitle measures with the title font and AddItem copies the colours.
                    men.TitleFontName = "Fonts/KingRichard42";
                    men.ItemFontName = "Fonts/MenuItemsFont";
                    men.BGColor = Color.Black;
                    men.Name = "MainMenu";
                    men.Title = "Assembly Line";
                    men.TitleColor = Color.AntiqueWhite;
                    men.NonSelectColor = Color.Beige;
                    men.SelectColor1 = Color.Firebrick;
                    men.SelectColor2 = Color.Chartreuse;
                    men.CenterTitle(5);
                    men.SetUpItems();
                    Managers.ScreenManager.AddScreen(men);

                    if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && Player.CanPurchase)
                    {
                        // The main menu stays inactive under the trial notice, which reactivates
                        // it through PreviousScreen when dismissed.
                        men.IsActive = false;
                        TrialMenu trial = new TrialMenu();
                        trial.PreviousScreen = men;
                        trial.IsActive = true;
                        trial.DrawScreen = true;
                        trial.SetUpItems();
                        Managers.ScreenManager.AddScreen(trial);
                    }
                    
                    // The screen is removed above. Clearing these flags stops it from acting or
                    // drawing for the rest of the frame.
                    IsActive = false;
                    DrawScreen = false;
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Game game = Managers.ScreenManager.game;
            SpriteBatch spriteBatch = Managers.ScreenManager.spriteBatch;
            assembly.UpdateProduct();

            game.GraphicsDevice.Clear(Color.BlanchedAlmond);
            int width;
            int height = 0;
            spriteBatch.Begin();
            Vector2 center;
            
            // Draw press start
            width = game.GraphicsDevice.Viewport.Width;
            height = game.GraphicsDevice.Viewport.Height;
            Vector2 size = fnt.MeasureString("Press Start");
            center = new Vector2(game.GraphicsDevice.Viewport.Width / 2, 600);
            size /= 2;
            center -= size;
            spriteBatch.DrawString(fnt, "Press Start", center, new Color(255, (int)TextColor, 0));
            // Puts the Start button image 3 pixels left of the prompt and centres it vertically on
            // the text line.
            center.X -= Managers.PictureManager.GetPicture("Start").Width + 3;
            center.Y += size.Y - (Managers.PictureManager.GetPicture("Start").Height / 2);
            spriteBatch.Draw(Managers.PictureManager.GetPicture("Start"), center, Color.White);

            // draw the moving line
            Rectangle src = new Rectangle();
            src.Width = 48;
            src.Height = 24;
            src.X = 0;
            center.Y = 80 + fnt.MeasureString("A").Y;
            center.X = 0;
            // Enough 48-pixel tiles to cover the width plus one: 1280 / 48 + 1 = 27.
            width = game.GraphicsDevice.Viewport.Width / 48 + 1;
            for (int w = 0; w < width; w++)
            {
                // Each tile picks one of four 24-pixel rows, offset by its index, so neighbouring
                // tiles show different frames.
                src.Y = 24 * ((AnimFrame + w) % 4);
                spriteBatch.Draw(Managers.PictureManager.GetPicture("ShortBelt"), center, src, Color.White);

                center.X += 48;
            }

            // draw the assembly title
            spriteBatch.DrawString(fnt, "Assembly Line", new Vector2(TextPos, 80), Color.DarkGreen);

            // draw the assembly line
            assembly.Draw();

            if (Fading)
            {
                Color fadecolor = Color.Black;

                // Converts remaining opacity to alpha, clamped to 0..255. For example, 40% opacity
                // gives (100 - 40) * 2.55 = 153.
                float a = (100.0f - OpacityPercent) * 255.0f / 100.0f;
                if (a < 0)
                    a = 0;
                else if (a > 255)
                    a = 255;
                fadecolor.A = (byte)a;
                width = Managers.ScreenManager.graphicsDevice.Viewport.Width;
                height = Managers.ScreenManager.graphicsDevice.Viewport.Height;
                spriteBatch.Draw(Managers.PictureManager.GetPicture("Fade"), new Rectangle(0, 0, width, height), fadecolor);
            }
            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
