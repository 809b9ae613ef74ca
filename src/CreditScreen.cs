/*
 * Shows a credits image that scrolls upward in a loop until B or Back is pressed, then fades it
 * out and returns to the previous screen. Update drives both the scrolling and the fade, and Draw
 * turns the opacity percentage into the image's alpha.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Managers;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace AssemblyLine
{
    class CreditScreen : Screen
    {
        private bool Fading;
        private float OpacityPercent = 100;
        private float showmilliseconds = 10;
        public float ShowMilliseconds
        {
            // Remaining fade time, scaled by the current opacity.
            get { return showmilliseconds / 100 * OpacityPercent; }
            set { showmilliseconds = value; Fading = true; }
        }
        
        Texture2D Credits;

        Vector2 pos = new Vector2(128, 720);

        public void Initialize()
        {
            ContentManager cm = ScreenManager.game.Content;

            Credits = cm.Load<Texture2D>("ScreenImages/Credits");
            // Fade length in milliseconds. At 5000, opacity drops by 0.02 percent per millisecond,
            // so the fade takes five seconds.
            showmilliseconds = 5000;
        }

        int cumElapsed = 0;

        public override void Update(GameTime gameTime)
        {
            Player.Update(gameTime);

            cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
            // Moves 2 pixels each time more than 50 ms have built up; any time beyond that is
            // dropped when the counter resets.
            if (cumElapsed > 50)
            {
                cumElapsed = 0;
                pos.Y -= 2;
                // Once the whole image has passed above the top edge, it starts again at y 720.
                if (pos.Y <= -Credits.Height)
                    pos.Y = 720;
            }

            if (!Fading)
            {
                if (ScreenManager.inputManager.GPPressed(Buttons.Back) || ScreenManager.inputManager.GPPressed(Buttons.B))
                {
                    SoundManager.PlaySound("Click");
                    Fading = true;
                }
                return;
            }
            // The percentage lost is proportional to elapsed time: with 5000 ms, a 16 ms frame
            // removes 0.32.
            OpacityPercent -= (100 / showmilliseconds) * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (OpacityPercent <= 0)
            {
                GoPrevious();
            }
        }

        public override void Draw(GameTime gameTime)
        {
            Game game = ScreenManager.game;
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            game.GraphicsDevice.Clear(Color.Aquamarine);
            spriteBatch.Begin();
            spriteBatch.Draw(Credits,pos, Color.FromNonPremultiplied(255,255,255,(int)(255*OpacityPercent/100)));
            

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
