#region Using Statements
using System;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion

namespace AssemblyLine
{
    /// <summary>
    /// Entry point. If the game throws at any time, the exception is passed to a separate
    /// crash-screen game, which is then run.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            try
            {
                using (AssemblyLineGame game = new AssemblyLineGame())
                {
                    game.Run();
                }
            }
            catch (Exception ex)
            {
                // MonoGame deletes the first game's GL context only when the next device starts, after
                // SDL has closed the X display it belonged to, which crashes Mesa; it is dropped here.
                ((System.Collections.Generic.List<IntPtr>)typeof(GraphicsDevice).GetField("_disposeContexts",
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
                using (CrashDebugGame game = new CrashDebugGame(ex))
                {
                    game.Run();
                }
            }
        }
    }
}
