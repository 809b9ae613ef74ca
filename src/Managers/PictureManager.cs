/*
 * Caches textures loaded through the game's content manager and render targets made on its
 * graphics device, each under a string key. Initialize must run before any add, since both use the
 * stored game, and it empties both caches.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Managers
{
    /// <summary>
    /// Loads the game's pictures once and hands them out by key, with the render targets that the
    /// products are drawn into.
    /// </summary>
    public static class PictureManager
    {
        static Game game;
        static Dictionary<string, Texture2D> pictures = new Dictionary<string, Texture2D>();
        static Dictionary<string, RenderTarget2D> targets = new Dictionary<string, RenderTarget2D>();

        public static void Initialize(Game theGame)
        {
            game = theGame;
            pictures.Clear();
            targets.Clear();
        }

        public static void AddPicture(string asset, string key)
        {
            // A key already held is overwritten, so the newest load wins.
            pictures[key] = game.Content.Load<Texture2D>(asset);
        }

        public static Texture2D GetPicture(string key)
        {
            // An unknown key throws KeyNotFoundException rather than returning null.
            return pictures[key];
        }

        public static void CreateRenderTarget(int width, int height, string key)
        {
            targets[key] = new RenderTarget2D(game.GraphicsDevice, width, height);
        }

        public static RenderTarget2D GetTarget(string key)
        {
            return targets[key];
        }
    }
}
