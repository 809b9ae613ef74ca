using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Managers
{
    /// <summary>
    /// Holds the screens in the order they were added, updates them oldest first and draws those
    /// whose DrawScreen is set, so later screens draw over earlier ones.
    /// </summary>
    public static class ScreenManager
    {
        public static Game game;
        public static SpriteBatch spriteBatch;
        public static InputManager inputManager;
        public static GraphicsDevice graphicsDevice;
        /// <summary>
        /// While false, RemoveScreen leaves the screen where it is.
        /// </summary>
        public static bool AllowRemovals = true;

        internal static List<Screen> screens = new List<Screen>();

        public static void Initialize(GraphicsDevice device, InputManager input, Game theGame)
        {
            graphicsDevice = device;
            inputManager = input;
            game = theGame;
            spriteBatch = new SpriteBatch(device);
            screens.Clear();
        }

        public static void AddScreen(Screen screen)
        {
            screens.Add(screen);
        }

        public static void RemoveScreen(Screen screen)
        {
            if (AllowRemovals)
                screens.Remove(screen);
        }

        /// <summary>
        /// Runs over the screens as they stood when the frame began: a screen added during the
        /// frame first updates on the next one, and a screen removed is not updated after it.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            foreach (Screen screen in screens.ToArray())
            {
                if (screens.Contains(screen))
                    screen.Update(gameTime);
            }
        }

        public static void Draw(GameTime gameTime)
        {
            foreach (Screen screen in screens.ToArray())
            {
                if (screen.DrawScreen)
                    screen.Draw(gameTime);
            }
        }
    }
}
