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
                using (CrashDebugGame game = new CrashDebugGame(ex))
                {
                    game.Run();
                }
            }
        }
    }
}
