/*
 * Shows a logo stretched over the whole viewport, fades it out, then replaces itself with a new
 * StartScreen. Initialize must load the logo texture before Draw runs. The fade starts only when
 * ShowMilliseconds is set, and its value sets the fade length. Draw turns the current opacity into
 * the logo's alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace AssemblyLine
{
    class LogoScreen : Screen
    {

        #region Initialization
        /// <summary>
        /// Used only as the fade length once ShowMilliseconds is set, which also sets this value.
        /// </summary>
        float showmilliseconds = 10.0f;
        bool Fading = false;
        float OpacityPercent = 100.0f;
        Texture2D Logo;
        public float ShowMilliseconds
        {
            get
            {
                return showmilliseconds / 100.0f * OpacityPercent;
            }
            set
            {
                showmilliseconds = value;
                Fading = true;
            }
        }

        public void Initialize()
        {
            ContentManager Content = ScreenManager.game.Content;
            Logo = Content.Load<Texture2D>("ScreenImages/Logo");
        }
        #endregion

        public override void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;
            Rectangle tsa = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
            MusicManager.NotifyPosition = new Vector2(640.0f, tsa.Bottom - 25);
            if (Fading)
            {
                // At 2000 ms and a 16 ms frame, opacity drops by 0.8 per frame.
                OpacityPercent -= 100.0f / showmilliseconds * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (OpacityPercent <= 0.0f)
                {
                    ScreenManager.RemoveScreen(this);
                    StartScreen screen = new StartScreen();
                    screen.Initialize();
                    screen.DrawScreen = true;
                    screen.IsActive = true;
                    ScreenManager.AddScreen(screen);
                }
            }
        }
        public override void Draw(GameTime gameTime)
        {
            Game game = ScreenManager.game;
            SpriteBatch s = ScreenManager.spriteBatch;
            int width, height;
            width = game.GraphicsDevice.Viewport.Width;
            height = game.GraphicsDevice.Viewport.Height;
            s.Begin();
            // Alpha is 255 times the opacity fraction, so 50 percent gives 127.
            s.Draw(Logo, new Rectangle(0, 0, width, height), Color.FromNonPremultiplied(255, 255, 255, (int)(255.0f*OpacityPercent/100.0f)));
            s.End();
            base.Draw(gameTime);
        }
    }
}
