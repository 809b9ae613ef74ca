/*
 * Lets a signed-in player browse and delete the levels they made in the editor. These are numbered
 * from 101 up to the highest saved level, and a highest of 100 means there are none. Levels appear
 * as a six-column grid of up to 24 tiles that scrolls a row of six at a time. The selected level's
 * desired product is loaded into a private Assembly to preview its front and back. Deleting one
 * level keeps the numbers contiguous by moving the highest level into the freed slot, while Delete
 * All hands off to a separate screen and then leaves.
 */
using System.Linq;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Managers;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace AssemblyLine
{
    class LevelManagerScreen : Screen
    {
        /// <summary>
        /// The selected level number, kept between 101 and highestLevel.
        /// </summary>
        int levelNum = 101;
        /// <summary>
        /// The first level number shown in the grid; it moves in steps of six from 101.
        /// </summary>
        int UpperLeft = 101;
        SpriteFont fnt, fntTitle;
        Assembly assembly = new Assembly();
        StringBuilder CurrentLevelName, HighestLevelName;
        StringBuilder sb;
        Texture2D levelPic, selectPic;

        /// <summary>
        /// Number of the last saved level; 100 means no levels exist.
        /// </summary>
        int highestLevel;

        InputManager inputManager;

        /// <summary>
        /// Set false when Initialize finds no levels; Update checks it after reinitialising.
        /// </summary>
        public bool good = true;


        public void Initialize()
        {
            ContentManager cm = ScreenManager.game.Content;

            fnt = cm.Load<SpriteFont>("Fonts/KingRichard20");
            fntTitle = cm.Load<SpriteFont>("Fonts/KingRichard42");

            sb = new StringBuilder(3);
            HighestLevelName = new StringBuilder(30);
            CurrentLevelName = new StringBuilder(30);

            highestLevel = Player.GetHighestEditorLevel();
            // With no levels, setup stops here, and only good records why.
            if (highestLevel == 100)
            {
                good = false;
                return;
            }

            inputManager = ScreenManager.inputManager;
            levelPic = PictureManager.GetPicture("LevelSelect");
            selectPic = PictureManager.GetPicture("LevelSelector");
            levelNum = 101;
            if (levelNum > highestLevel)
            {
                levelNum = highestLevel;
            }
            UpdateStrings();
        }

        private void DeleteLevel()
        {
            // Deleting a middle level moves the highest level into its slot. With levels 101 to
            // 105, deleting 103 writes 105's desired product as 103; 105's file is then removed
            // below and the highest becomes 104.
            if (levelNum != highestLevel)
            {
                assembly.LoadCustomLevel(HighestLevelName.ToString());

                Player.Delete(CurrentLevelName.ToString());
                Player.WriteLevelDesired(CurrentLevelName.ToString(), assembly);
            }
            else
            {
                // When the highest level is deleted, only the selection needs to move down to the
                // new last level.
                levelNum--;
            }
            Player.Delete(HighestLevelName.ToString());
            highestLevel--;

            UpdateStrings();

            // If that was the only level, nothing remains to manage.
            if (highestLevel == 100)
            {
                GoPrevious();
            }
        }

        private void DeleteAll()
        {
            DeletingScreen deletingScreen = new DeletingScreen();
            deletingScreen.Initialize(this);
            ScreenManager.AddScreen(deletingScreen);
            
            // Update then returns to the previous screen on its next active frame instead of
            // handling input.
            isDeleting = true;
        }




        bool isDeleting = false;

        public override void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            if (isDeleting)
            {
                
                GoPrevious();
                return;
            }
            Rectangle bounds = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;

            MusicManager.NotifyPosition = new Vector2(640,bounds.Bottom - 25);

            Player.Update(gameTime);
            // A sign-out leaves this screen and the one beneath it. Any other profile change
            // rebuilds the list for the new profile, or leaves when that profile has none.
            if (Player.Changed)
            {
                if (!Player.SignedIn)
                {
                    GoPrevious();
                    PreviousScreen.GoPrevious();
                    return;
                }
                Initialize();
                if (!good)
                {
                    GoPrevious();
                    return;
                }
            }

            if (inputManager.GPPressed(Buttons.B))
            {
                GoPrevious();
            }
            if (inputManager.GPPressed(Buttons.Back))
            {
                GoPrevious();
            }
            if (inputManager.GPPressed(Buttons.X))
            {
                DeleteLevel();
            }
            if (inputManager.GPPressed(Buttons.Y))
            {
                DeleteAll();
                // Returns at once, so no other input is handled in the frame that hands off to the
                // deleting screen.
                return;
            }
            if (inputManager.GPUp())
            {
                // A move up a row is undone if it goes below 101: from 103 it reaches 97 and is
                // pushed back to 103.
                levelNum -= 6;
                while (levelNum <= 100)
                {
                    levelNum += 6;
                }
                UpdateStrings();
            }
            if (inputManager.GPDown())
            {
                // Likewise, a move down a row is undone if it passes the last level.
                levelNum += 6;
                while (levelNum > highestLevel)
                {
                    levelNum -= 6;
                }
                UpdateStrings();
            }
            if (inputManager.GPLeft())
            {
                // Column 1 is the first entry of a row, so Left wraps to the row's last entry: 107
                // becomes 112, which is then clamped down to highestLevel if that is lower.
                if ((levelNum - 100) % 6 == 1)
                {
                    levelNum += 5;
                }
                else
                {
                    levelNum--;
                }
                while (levelNum <= 100)
                {
                    levelNum++;
                }
                while (levelNum > highestLevel)
                {
                    levelNum--;
                }
                UpdateStrings();
            }
            if (inputManager.GPRight())
            {
                // Column 0 is the sixth entry of a row, so Right wraps to the row's first entry:
                // 106 becomes 101.
                if ((levelNum - 100) % 6 == 0)
                {
                    levelNum -= 5;
                }
                else
                {
                    levelNum++;
                }
                while (levelNum <= 100)
                {
                    levelNum++;
                }
                while (levelNum > highestLevel)
                {
                    levelNum--;
                }
                UpdateStrings();
            }

            // Scrolls the 24-tile window by whole rows until the selection is visible; selecting
            // 125 while 101 is at the top moves the top to 107.
            while (levelNum < UpperLeft)
                UpperLeft -= 6;
            while (levelNum >= UpperLeft + 24)
                UpperLeft += 6;
        }

        /// <summary>
        /// Builds the "&lt;number&gt;.Level" file names for the selected and highest levels and
        /// loads the selected one for the preview, so it must run after every change to levelNum or
        /// highestLevel.
        /// </summary>
        private void UpdateStrings()
        {
            HighestLevelName.Length = 0;
            HighestLevelName.Append(highestLevel);
            HighestLevelName.Append(".Level");

            CurrentLevelName.Length = 0;
            CurrentLevelName.Append(levelNum);
            CurrentLevelName.Append(".Level");

            assembly.LoadCustomLevel(CurrentLevelName.ToString());
        }



        public override void Draw(GameTime gameTime)
        {
            if (!DrawScreen)
                return;

            Game game = ScreenManager.game;
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;

            // The previews are drawn into their render targets before the clear, since switching
            // back to the back buffer discards what was drawn on it.
            Texture2D frontPic = assembly.GetDesiredFront();
            Texture2D backPic = assembly.GetDesiredBack();

            game.GraphicsDevice.Clear(Color.BlanchedAlmond);

            Vector2 pos = new Vector2(128.0f, 136.0f);
            Vector2 diff;

            Vector2 previewPos = new Vector2(1024f, 200f);

            Vector2 backOffset = new Vector2(3.0f, 158.0f);
            Vector2 frontOffset = new Vector2(3.0f, 18.0f);

            int i = 0;
            int l = UpperLeft;

            spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

            diff = new Vector2(640.0f, 72.0f);
            diff.X -= fntTitle.MeasureString("Level Manager").X / 2;
            spriteBatch.DrawString(fntTitle, "Level Manager", diff, Color.Black);

            // Lays out tiles starting at UpperLeft until 24 are drawn or the last level is
            // reached.
            while (i < 24 && l <= highestLevel)
            {
                sb.Length = 0;
                sb.Append(l);
                diff = pos + new Vector2(64.0f, 64.0f);
                // Centres the number on its tile by subtracting half its measured size from the
                // tile centre at (64, 64).
                diff -= fnt.MeasureString(sb.ToString()) / 2.0f;

                spriteBatch.Draw(levelPic, pos, Color.White);
                spriteBatch.DrawString(fnt, sb.ToString(), diff, Color.Black);
                if (l == levelNum)
                {
                    spriteBatch.Draw(selectPic, pos, Color.White);
                }

                i++;
                l++;
                pos.X += 128.0f;
                // After the sixth tile, x reaches 896, which is past 780, so each row holds six
                // tiles before wrapping.
                if (pos.X > 780)
                {
                    pos.Y += 128.0f;
                    pos.X = 128.0f;
                }
            }

            pos = new Vector2(192.0f, 650.0f);
            spriteBatch.Draw(PictureManager.GetPicture("X"), pos, Color.White);

            pos += new Vector2(35.0f, 15.0f);
            pos.Y -= fnt.MeasureString("Delete").Y / 2.0f;
            spriteBatch.DrawString(fnt, "Delete", pos, Color.Black);

            pos.Y = 650.0f;
            // Places the B icon far enough left of 1152 to leave room for its label beside it,
            // whatever the label's width.
            pos.X = 1152.0f - (99.0f + fnt.MeasureString("Back").X);
            spriteBatch.Draw(PictureManager.GetPicture("B"), pos, Color.White);

            pos += new Vector2(35.0f, 15.0f);
            pos.Y -= fnt.MeasureString("Back").Y / 2.0f;
            spriteBatch.DrawString(fnt, "Back", pos, Color.Black);

            pos.Y = 650.0f;
            string str = "Delete All (No Confirm)";
            pos.X = 640.0f;
            // Centres the Y icon and its label together on x 640, counting the 35-pixel offset
            // before the text.
            pos.X -= (fnt.MeasureString(str).X + 35.0f) / 2;

            spriteBatch.Draw(PictureManager.GetPicture("Y"), pos, Color.White);

            pos += new Vector2(35.0f, 15.0f);
            pos.Y -= fnt.MeasureString("A").Y / 2.0f;
            // Truncates to whole pixels, since the halved measurements can leave fractions.
            pos.X = (int)pos.X;
            pos.Y = (int)pos.Y;
            spriteBatch.DrawString(fnt, str, pos, Color.Red);

            spriteBatch.Draw(PictureManager.GetPicture("Desired"), previewPos, Color.White);
            spriteBatch.Draw(frontPic, previewPos + frontOffset, Color.White);
            spriteBatch.Draw(backPic, previewPos + backOffset, Color.White);

            spriteBatch.End();
        }
    }
}
