/*
 * Converts old-format level files to the current format on a background thread and shows a
 * progress counter. Initialize records Num as Total, loads the font and starts the worker. It does
 * not set PreviousScreen, which GoPrevious uses. The worker handles 101.Level through Num.Level
 * and shares Current and Finished with Update under ThreadLocker. For Num = 105 it converts five
 * files and shows 1 / 5 up to 5 / 5.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using System.Threading;

namespace AssemblyLine
{
    class UpdatingScreen : Managers.Screen
    {
        private readonly object ThreadLocker = new object();
        private bool Finished;
        private SpriteFont Fnt;
        private int Total;
        private int Current;
        private Thread UpdateThread;
        /// <summary>
        /// Used only by the worker thread, to hold each level as it is converted.
        /// </summary>
        Assembly assembly = new Assembly();
        StringBuilder sb = new StringBuilder(20);

        public void Initialize(int Num)
        {
            Total = Num;
            Fnt = Managers.ScreenManager.game.Content.Load<SpriteFont>("Fonts/UpdateFont");
            Current = 1;

            // start the level updater
            UpdateThread = new Thread(UpdaterThread);
            UpdateThread.Start();
        }

        public void UpdaterThread()
        {
            // The worker uses its own builder, separate from the sb field that Update rewrites
            // each frame on the game thread.
            StringBuilder sb = new StringBuilder(20);
            // convert all the old levels.
            for (int i = 101; i <= Total; i++)
            {
                lock (ThreadLocker)
                {
                    Current = i - 100;
                }

                sb.Length = 0;
                sb.Append(i);
                sb.Append(".Level");
                // Each level is loaded in the old format and written in the current one. The old
                // file is deleted only after the write call has returned.
                assembly.LoadCustomLevelOld(sb.ToString());
                Player.WriteLevelDesired(sb.ToString(), assembly);
                Player.DeleteOld(sb.ToString());
            }

            lock (ThreadLocker)
            {
                // Set only after the last file is processed, so Update leaves only once conversion
                // is done.
                Finished = true;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // Build the progress text
            sb.Length = 0;
            lock (ThreadLocker)
            {
                if (Finished)
                {
                    GoPrevious();
                    return;
                }
                else
                    sb.Append(Current);
            }
            sb.Append(" / ");
            // Files are numbered from 101, so the total shown is Total minus 100.
            sb.Append(Total - 100);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Managers.ScreenManager.spriteBatch.Begin();

            Texture2D pic = Managers.PictureManager.GetPicture("UpdateImage");
            String loaded = sb.ToString();
            Vector2 picCenter = new Vector2(640, 360);
            // Half the image size is subtracted to centre it on (640,360). The text below is then
            // centred on X = 640 and floored to a whole pixel.
            picCenter.X -= pic.Width / 2;
            picCenter.Y -= pic.Height / 2;
            Managers.ScreenManager.spriteBatch.Draw(pic, picCenter, Color.White);

            picCenter.X = 640;
            picCenter.Y = picCenter.Y + 300;

            picCenter.X -= Fnt.MeasureString(loaded).X / 2.0f;
            picCenter.X = (float)Math.Floor(picCenter.X);
            Managers.ScreenManager.spriteBatch.DrawString(Fnt, loaded, picCenter, Color.Yellow);
            Managers.ScreenManager.spriteBatch.End();
        }
    }
}
