/*
 * Shows a grid of numbered level tiles, lets the gamepad move a selection through it, and starts a
 * GameScreen for the chosen level. Initialize loads fonts, pictures and the count of available
 * levels, and can first push an UpdatingScreen; the HadUpdate flag then makes Update read that
 * count again. Update handles input, wraps and clamps levelNum, and scrolls UpperLeft so the
 * selection stays among the 32 visible tiles. Draw renders up to four rows of eight tiles starting
 * at UpperLeft, with a lock on tiles above Player.HighestLevel, which A will not start. Initialize
 * must run before Update or Draw, because the fonts, builders and pictures are null until then.
 */
namespace AssemblyLine
{
    using System.IO;
    using System.Text;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Managers;

    internal class LevelSelectScreen : Screen
    {
        SpriteFont fnt;
        SpriteFont fntTitle;

        /// <summary>
        /// Read once when the screen is constructed, so the selection starts on the furthest
        /// unlocked level; Initialize clamps it to highestLevel.
        /// </summary>
        int levelNum = Player.HighestLevel;
        StringBuilder LevelName;
        StringBuilder LevelFile;
        StringBuilder shortLevelFile;
        StringBuilder sb;
        Vector2 LockOffset = new Vector2(4, 4);
        Texture2D levelPic;
        Texture2D selectPic;
        Texture2D lockPic;
        /// <summary>
        /// Number of the level shown in the top-left tile; it only moves in steps of 8 from 1, so
        /// it stays at 1 plus a multiple of 8 and each row begins at the start of a row of the
        /// grid.
        /// </summary>
        int UpperLeft = 1;
        int highestLevel;

        InputManager inputManager;

        bool HadUpdate;
        bool waitForSelect;

        public void Initialize()
        {
            ContentManager content = ScreenManager.game.Content;
            fnt = content.Load<SpriteFont>("Fonts/KingRichard20");
            fntTitle = content.Load<SpriteFont>("Fonts/KingRichard42");
            sb = new StringBuilder(3);
            LevelName = new StringBuilder(3);
            LevelFile = new StringBuilder(30);
            shortLevelFile = new StringBuilder(30);
            // When this value exceeds 100, the screen stays drawn but inactive while
            // UpdatingScreen runs with it as PreviousScreen, and HadUpdate makes the first active
            // Update read the level count again instead of trusting the one read below.
            if (Player.GetHighestEditorLevelOld() > 100)
            {
                HadUpdate = true;
                DrawScreen = true;
                IsActive = false;
                UpdatingScreen US = new UpdatingScreen();
                US.Initialize(Player.GetHighestEditorLevelOld());
                US.PreviousScreen = this;
                US.IsActive = true;
                US.DrawScreen = true;
                ScreenManager.AddScreen(US);
            }
            highestLevel = Player.GetHighestEditorLevel();
            inputManager = ScreenManager.inputManager;
            levelPic = PictureManager.GetPicture("LevelSelect");
            selectPic = PictureManager.GetPicture("LevelSelector");
            lockPic = PictureManager.GetPicture("Lock");
            if (levelNum > highestLevel)
                levelNum = highestLevel;
        }

        /// <summary>
        /// Points levelNum at the requested level, rebuilds the shared path strings, tries the
        /// content path with File.Exists and then the short name through Player.FileExists, and
        /// restores levelNum and the strings before returning.
        /// </summary>
        bool FileExists(int level)
        {
            bool Existed = false;
            int SaveLevelNum = levelNum;
            levelNum = level;
            UpdateStrings();
            if (File.Exists(LevelFile.ToString()))
            {
                Existed = true;
            }
            if (!Existed)
            {
                if (Player.FileExists(shortLevelFile.ToString()))
                {
                    Existed = true;
                }
            }
            levelNum = SaveLevelNum;
            UpdateStrings();
            return Existed;
        }

        /// <summary>
        /// Same swap-and-restore of levelNum as FileExists, but only the path under
        /// Content/Levels/Products is checked.
        /// </summary>
        public bool FileExistsContent(int level)
        {
            bool Existed = false;
            int SaveLevelNum = levelNum;
            levelNum = level;
            UpdateStrings();
            if (File.Exists(LevelFile.ToString()))
            {
                Existed = true;
            }
            levelNum = SaveLevelNum;
            UpdateStrings();
            return Existed;
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;
            // Input is ignored while a system Guide overlay is open.
            if (Guide.IsVisible)
                return;
            Rectangle Safe = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
            MusicManager.NotifyPosition = new Vector2(640, Safe.Bottom - 25);
            if (HadUpdate)
            {
                HadUpdate = false;
                highestLevel = Player.GetHighestEditorLevel();
                if (levelNum > highestLevel)
                    levelNum = highestLevel;
            }
            Player.Update(gameTime);
            // A change of player only sets waitForSelect; Player.Load runs on the first frame on
            // which Player.IsReady is true, which may be several frames later.
            if (Player.Changed)
            {
                waitForSelect = true;
            }
            if (waitForSelect)
            {
                if (Player.IsReady)
                {
                    Player.Load();
                    waitForSelect = false;
                }
            }
            if (inputManager.GPPressed(Buttons.Back))
            {
                GoPrevious();
            }
            if (inputManager.GPPressed(Buttons.A))
            {
                // Only levels up to Player.HighestLevel can be started; pressing A on a locked
                // tile does nothing, not even the click sound.
                if (levelNum <= Player.HighestLevel)
                {
                    SoundManager.PlaySound("Click");
                    GameScreen gameScreen = new GameScreen();
                    gameScreen.Initialize();
                    gameScreen.LevelNum = levelNum;
                    gameScreen.PreviousScreen = this;
                    gameScreen.IsActive = true;
                    gameScreen.DrawScreen = true;
                    IsActive = false;
                    DrawScreen = false;
                    ScreenManager.AddScreen(gameScreen);
                }
            }
            if (inputManager.GPPressed(Buttons.B))
            {
                GoPrevious();
            }
            // Up moves one row back; adding 8 until the number is positive keeps the top row in
            // place, e.g. from 3: 3 - 8 = -5, then -5 + 8 = 3.
            if (inputManager.GPUp())
            {
                levelNum -= 8;
                while (levelNum <= 0)
                    levelNum += 8;
                UpdateStrings();
            }
            // Down moves one row on, but returns to the same column if that passes highestLevel,
            // e.g. from 10 with highestLevel 12: 18 becomes 10 again.
            if (inputManager.GPDown())
            {
                levelNum += 8;
                while (levelNum > highestLevel)
                    levelNum -= 8;
                UpdateStrings();
            }
            // Left wraps within a row, whose numbers end in n % 8 = 1 on the left and 0 on the
            // right, so 9 goes to 16; if that passes highestLevel the clamp pulls it back, e.g. to
            // 12 when highestLevel is 12.
            if (inputManager.GPLeft())
            {
                if (levelNum%8 == 1)
                    levelNum += 7;
                else
                    levelNum--;

                while (levelNum <= 0)
                    levelNum++;
                while (levelNum > highestLevel)
                    levelNum--;
                UpdateStrings();
            }
            if (inputManager.GPRight())
            {
                // Right wraps from the last column to the first, 16 going to 9; from 12 with
                // highestLevel 12, 13 is clamped back to 12.
                if (levelNum%8 == 0)
                    levelNum -= 7;
                else
                    levelNum++;

                while (levelNum < 0)
                    levelNum++;
                while (levelNum > highestLevel)
                    levelNum--;
                UpdateStrings();
            }
            // Scrolls by whole rows until levelNum lies in UpperLeft to UpperLeft + 31, e.g.
            // levelNum 40 with UpperLeft 1 gives 40 >= 33, so UpperLeft becomes 9.
            while (levelNum < UpperLeft)
                UpperLeft -= 8;
            while (levelNum >= UpperLeft + 32)
                UpperLeft += 8;
        }

        /// <summary>
        /// Rewrites the three builders in place from levelNum, e.g. 7 gives "7",
        /// "Content/Levels/Products/7.Level" and "7.Level"; FileExists and FileExistsContent depend
        /// on this.
        /// </summary>
        void UpdateStrings()
        {
            LevelName.Length = 0;
            LevelName.Append(levelNum);
            LevelFile.Length = 0;
            LevelFile.Append("Content/Levels/Products/");
            LevelFile.Append(levelNum);
            LevelFile.Append(".Level");
            shortLevelFile.Length = 0;
            shortLevelFile.Append(levelNum);
            shortLevelFile.Append(".Level");
        }

        public override void Draw(GameTime gameTime)
        {
            Game CurrentGame = ScreenManager.game;
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            CurrentGame.GraphicsDevice.Clear(Color.BlanchedAlmond);
            // Tiles are 128 pixels apart from (128, 136), and a row wraps once X passes 1150, so
            // eight tiles fit per row: the ninth X would be 1152.
            Vector2 StartPos = new Vector2(128, 136);
            Vector2 DrawPos;
            int a = 0;
            int LevelCount = UpperLeft;
            spriteBatch.Begin();
            DrawPos = new Vector2(640, 72);
            DrawPos.X -= fntTitle.MeasureString("Level Selection").X / 2;
            spriteBatch.DrawString(fntTitle, "Level Selection", DrawPos, Color.Black);
            // Stops after 32 tiles or at highestLevel, whichever comes first, so a last page can
            // be short.
            while ((a < 32) && (LevelCount <= highestLevel))
            {
                sb.Length = 0;
                sb.Append(LevelCount);
                // The number is centred on the tile's midpoint, 64 pixels right and down from its
                // corner.
                DrawPos = StartPos + new Vector2(64, 64);
                DrawPos -= fnt.MeasureString(sb.ToString())/2;
                spriteBatch.Draw(levelPic, StartPos, Color.White);
                spriteBatch.DrawString(fnt, sb.ToString(), DrawPos, Color.Black);
                if (LevelCount == levelNum)
                {
                    spriteBatch.Draw(selectPic, StartPos, Color.White);
                }
                if (LevelCount > Player.HighestLevel)
                {
                    spriteBatch.Draw(lockPic, LockOffset + StartPos, Color.White);
                }
                a++;
                LevelCount++;
                StartPos.X += 128;
                if (StartPos.X > 1150)
                {
                    StartPos.Y += 128;
                    StartPos.X = 128;
                }
            }
            // Button hints: the A icon sits at (192, 650) with its label 35 pixels to the right
            // and centred 15 pixels down; the B icon is placed so its label ends at X 1088.
            StartPos = new Vector2(192, 650);
            spriteBatch.Draw(PictureManager.GetPicture("A"), StartPos, Color.White);
            StartPos += new Vector2(35, 15);
            StartPos.Y -= fnt.MeasureString("Select").Y/2;
            spriteBatch.DrawString(fnt, "Select", StartPos, Color.Black);
            StartPos.Y = 650;
            StartPos.X = 1152 - (99 + fnt.MeasureString("Back").X);
            spriteBatch.Draw(PictureManager.GetPicture("B"), StartPos, Color.White);
            StartPos += new Vector2(35, 15);
            StartPos.Y -= fnt.MeasureString("Back").Y/2;
            spriteBatch.DrawString(fnt, "Back", StartPos, Color.Black);
            spriteBatch.End();
        }
    }
}
