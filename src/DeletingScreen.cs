/*
 * Shows a progress counter while a background thread deletes every level that Player.GetLevelList
 * returns. Initialize deactivates the calling screen, stores it as PreviousScreen, counts the
 * levels and starts the worker thread. The worker and the game loop share Current and Finished,
 * and every access goes through ThreadLocker. Update rebuilds the "current / total" text each
 * frame and calls GoPrevious once Finished is set. Draw centres an image on (640,360) and puts the
 * text below it.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Linq;
using System.Threading;

namespace AssemblyLine
{
    class DeletingScreen : Managers.Screen
    {
        private readonly object ThreadLocker = new object();
        private bool Finished;
        private SpriteFont Fnt;
        private int Total;
        private int Current;
        private Thread DeleteThread;

        Assembly assembly = new Assembly();
        StringBuilder sb = new StringBuilder(20);

        public void Initialize(Managers.Screen Previous)
        {
            IsActive = true;
            DrawScreen = true;
            Previous.IsActive = false;
            PreviousScreen = Previous;
            // Total comes from its own GetLevelList call, not from the array the worker loads.
            Total = Player.GetLevelList().Count();
            Fnt = Managers.ScreenManager.game.Content.Load<SpriteFont>("Fonts/UpdateFont");
            // Starts at 1, so the first frame shows "1 / N" before the worker has written
            // anything. With an empty list it shows "1 / 0" until the worker sets Finished.
            Current = 1;

            // start the level deleter
            DeleteThread = new Thread(DeleterThread);
            DeleteThread.Start();
        }

        public void DeleterThread()
        {
            // load the level names
            string[] Levels = Player.GetLevelList();

            // delete all the levels.
            int i = 1;
            foreach(string level in Levels)
            {
                // Current is written before the delete, so while the third level is being removed
                // the counter reads 3.
                lock (ThreadLocker)
                {
                    Current = i;
                }

                Player.Delete(level);
                i++;
            }

            // Finished is set only after the loop, so Update leaves only once the last
            // Player.Delete has returned.
            lock (ThreadLocker)
            {
                Finished = true;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // The builder is cleared and refilled each frame rather than replaced.
            sb.Length = 0;
            lock (ThreadLocker)
            {
                if (Finished)
                {
                    GoPrevious();
                    // Returning here skips base.Update once the screen has gone back.
                    return;
                }
                else
                    sb.Append(Current);
            }

            sb.Append(" / ");
            // Total is read without the lock because it is written only in Initialize, before the
            // thread starts.
            sb.Append(Total);

            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            Managers.ScreenManager.spriteBatch.Begin();

            // draw the delete screen image
            Texture2D pic = Managers.PictureManager.GetPicture("DeleteImage");
            String loaded = sb.ToString();
            Vector2 picCenter = new Vector2(640, 360);
            // Subtracting half the image size puts the image's centre on (640,360).
            picCenter.X -= pic.Width / 2;
            picCenter.Y -= pic.Height / 2;
            Managers.ScreenManager.spriteBatch.Draw(pic, picCenter, Color.White);

            picCenter.X = 640;
            // The text sits 300 pixels below the image's top edge and is centred on X = 640 on the
            // next lines.
            picCenter.Y = picCenter.Y + 300;

            picCenter.X -= Fnt.MeasureString(loaded).X / 2.0f;
            picCenter.X = (float)Math.Floor(picCenter.X);
            Managers.ScreenManager.spriteBatch.DrawString(Fnt, loaded, picCenter, Color.Yellow);

            Managers.ScreenManager.spriteBatch.End();
        }
    }
}
