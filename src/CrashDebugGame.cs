/*
 * Runs as a separate, minimal game that shows an exception's message and stack trace as white text
 * on a black screen until Back is pressed on any of the four controllers. It loads only a single
 * font, so it can run without the main game's managers or content.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AssemblyLine
{
    class CrashDebugGame : Game
    {
        SpriteBatch spriteBatch;
        SpriteFont font;
        readonly Exception exception;
        GraphicsDeviceManager graphics;
        public CrashDebugGame(Exception exception)
        {
            this.exception = exception;
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            font = Content.Load<SpriteFont>("Fonts/CrashFont");
            spriteBatch = new SpriteBatch(GraphicsDevice);
        }

        protected override void Update(GameTime gameTime)
        {
            // Player one's pad is read through Managers.PadStandIn rather than GamePad, while
            // players two to four use GamePad directly; a Back press on any of them exits.
            for (PlayerIndex p = PlayerIndex.One; p <= PlayerIndex.Four; p++)
                if ((p == PlayerIndex.One ? Managers.PadStandIn.GetState() : GamePad.GetState(p)).Buttons.Back == ButtonState.Pressed)
                    Exit();
            
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();

            spriteBatch.DrawString(font, "**** CRASH LOG ****", new Vector2(100, 100), Color.White);
            spriteBatch.DrawString(font, "Press Back to Exit", new Vector2(100, 120), Color.White);

            spriteBatch.DrawString(font, string.Format("Exception: {0}", exception.Message), new Vector2(100, 140), Color.White);
            spriteBatch.DrawString(font, string.Format("Stack Trace:\n{0}", exception.StackTrace), new Vector2(100, 160), Color.White);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
