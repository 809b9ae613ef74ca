/*
 * Runs the level editor, where the player fills an assembly by placing machines from a row of six
 * preset machines, adjusts those presets with the D-pad, and saves the result under the next
 * editor level number. Initialize loads the fonts, lays out the assembly and the preset row, and
 * takes the level number from Player.GetHighestEditorLevel plus one. If
 * Player.GetHighestEditorLevelOld exceeds 100, it first pushes an UpdatingScreen and sets
 * HadUpdate, so Update reads the number again once this screen is active. Every change to levelNum
 * must be followed by UpdateStrings, which rebuilds the three name builders. Draw shows the
 * assembly, the current product, the control hints, the presets and the level number.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace AssemblyLine
{
    class EditorScreen : Screen
    {

        #region Initialization
        /// <summary>
        /// Set only by the ShowMilliseconds setter. While it is true, Update reads no input and
        /// lowers OpacityPercent until the screen removes itself.
        /// </summary>
        bool Fading = false;
        /// <summary>
        /// Fade length in milliseconds. Opacity falls by 100 / showmilliseconds per millisecond, so
        /// 3000 takes it from 100 to 0 in three seconds.
        /// </summary>
        float showmilliseconds = 3000.0f;
        SpriteFont fnt;
        /// <summary>
        /// The getter scales the set duration by the current opacity, giving the time left in the
        /// fade. Setting a value also starts the fade.
        /// </summary>
        public float ShowMilliseconds
        {
            get
            {
                return showmilliseconds / 100.0f * OpacityPercent;
            }
            set
            {
                showmilliseconds = value;
                Fading = true;
            }
        }
        float OpacityPercent = 100.0f;
        /// <summary>
        /// Holds the preset machines, indexed by SelectedMachine. Initialize places them 150 pixels
        /// apart, and Draw's selection marker uses the same step.
        /// </summary>
        Machine[] machines = new Machine[6];
        /// <summary>
        /// Stays within 0 to 5, because the trigger handlers in Update wrap it at both ends.
        /// </summary>
        int SelectedMachine;
        Assembly assembly;
        Vector2 SelectionMachinesPos;
        /// <summary>
        /// LevelName is the on-screen number, LevelFile the path under the content folder, and
        /// shortLevelFile the bare name passed to Player. For levelNum 7 they hold "7",
        /// "Content/Levels/Products/7.Level" and "7.Level".
        /// </summary>
        StringBuilder LevelName;
        StringBuilder LevelFile;
        StringBuilder shortLevelFile;
        /// <summary>
        /// The number the next save is written under. After each successful save it stays one above
        /// highestLevel.
        /// </summary>
        int levelNum = 1;
        int highestLevel = 1;
        /// <summary>
        /// Cached in Initialize for Draw's layout. Update and Draw's level label read the title
        /// safe area again instead.
        /// </summary>
        Rectangle tsa;
        SpriteFont fntSmall;

        /// <summary>
        /// Must run before Update or Draw, which use assembly, machines, fonts and the string
        /// builders. Previous is the screen reactivated when the fade ends.
        /// </summary>
        public void Initialize(Screen Previous)
        {
            tsa = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
            ContentManager Content = ScreenManager.game.Content;
            fnt = Content.Load<SpriteFont>("Fonts/KingRichard20");
            fntSmall = Content.Load<SpriteFont>("Fonts/DPadFont");
            assembly = new Assembly();
            assembly.Position = new Vector2(280.0f, tsa.Top + 5);
            assembly.DrawSelected = true;
            // The preset row sits 150 pixels above the bottom of the title safe area. Draw places
            // the button hints just above this same line.
            SelectionMachinesPos = new Vector2(tsa.Left + 5, tsa.Bottom - 150);
            PreviousScreen = Previous;
            DrawScreen = true;
            IsActive = true;

            // Each preset machine is bound to the editing assembly. Machine i goes to x = left + 5
            // + 150 * i, so slot 2 lands at left + 305.
            Vector2 pos = SelectionMachinesPos;
            for (int i = 0; i < 6; i++)
            {
                machines[i] = new Machine(assembly);
                machines[i].Position = pos;
                machines[i].State = Machine.MachineState.Idle;
                pos.X += 150.0f;
            }
            // Sets each slot's starting type and settings. The D-pad later changes these presets
            // in place.
            machines[0].Type = Machine.MachineType.Drill;
            machines[0].TypeDrill = Machine.DrillType.Round;
            machines[0].NumDrillHoles = 1;
            machines[1].Type = Machine.MachineType.Laser;
            machines[1].TypeLaser = Machine.LaserType.Thin;
            machines[2].Type = Machine.MachineType.Painter;
            machines[2].ColorPaint = Machine.PaintColor.Red;
            machines[3].Type = Machine.MachineType.Rotator;
            machines[3].RotateAngle = Machine.RotatorAngle.Rotate45;
            machines[4].Type = Machine.MachineType.Flipper;
            machines[5].Type = Machine.MachineType.Conveyor;

            LevelName = new StringBuilder(3);
            LevelFile = new StringBuilder(30);
            shortLevelFile = new StringBuilder(30);

            levelNum = 101;
            // Deactivates this screen and pushes an UpdatingScreen that returns to it. HadUpdate
            // makes the next active Update read the highest level again, since the value read
            // below comes before that screen has run.
            if (Player.GetHighestEditorLevelOld() > 100)
            {
                HadUpdate = true;
                IsActive = false;
                UpdatingScreen uscreen = new UpdatingScreen();
                uscreen.Initialize(Player.GetHighestEditorLevelOld());
                uscreen.PreviousScreen = this;
                uscreen.IsActive = true;
                uscreen.DrawScreen = true;
                ScreenManager.AddScreen(uscreen);
            }
            highestLevel = Player.GetHighestEditorLevel();

            // If the highest saved editor level is 4, the editor starts on level 5, and the
            // builders hold "5" and "5.Level".
            levelNum = highestLevel + 1;
            UpdateStrings();
            // Player.UpdateLocks gets the new number each time levelNum changes: here, after a
            // save and after an update. The IsLocked checks on the presets are read afterwards.
            Player.UpdateLocks(levelNum);
        }

        public bool HadUpdate;

        /// <summary>
        /// Points levelNum at the asked level only to build its paths. It checks the content folder
        /// first and then Player's storage by short name, then restores levelNum and the builders,
        /// so the editor's state is unchanged afterwards.
        /// </summary>
        private bool FileExists(int level)
        {
            bool ret = false;
            int lvlnum = levelNum;
            levelNum = level;
            UpdateStrings();
            if (File.Exists(LevelFile.ToString()))
            {
                ret = true;
            }
            if (ret == false)
            {
                if (Player.FileExists(shortLevelFile.ToString()))
                {
                    ret = true;
                }
            }
            levelNum = lvlnum;
            UpdateStrings();
            return ret;
        }

        /// <summary>
        /// Works like FileExists but looks only in the content folder, not in Player's storage.
        /// </summary>
        public bool FileExistsContent(int level)
        {
            bool ret = false;
            int lvlnum = levelNum;
            levelNum = level;
            UpdateStrings();
            if (File.Exists(LevelFile.ToString()))
            {
                ret = true;
            }
            levelNum = lvlnum;
            UpdateStrings();
            return ret;
        }

        public override void Update(GameTime gameTime)
        {
            // The screen is inactive while the in-editor menu or the updating screen is on top.
            if (!IsActive)
                return;
            Rectangle tsa = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
            MusicManager.NotifyPosition = new Vector2(640.0f, tsa.Top + 25);
            // Runs once after the updating screen hands control back, then clears itself.
            if (HadUpdate == true)
            {
                HadUpdate = false;
                highestLevel = Player.GetHighestEditorLevel();

                levelNum = highestLevel + 1;
                UpdateStrings();
                Player.UpdateLocks(levelNum);
            }
            if (!Fading)
            {
                Player.Update(gameTime);
                // If Player reports a change, the screen returns to the previous one and handles
                // no more input this frame.
                if (Player.Changed)
                {
                    GoPrevious();
                    return;
                }

                #region Button Presses
                // X resets the assembly and then randomizes it.
                if (ScreenManager.inputManager.GPPressed(Buttons.X))
                {
                    assembly.Reset();
                    assembly.Randomize();
                }

                // A places the highlighted preset into the assembly's selected slot unless it is
                // locked, then moves the selection on, so repeated presses fill slots in turn.
                if (ScreenManager.inputManager.GPPressed(Buttons.A) && !machines[SelectedMachine].IsLocked())
                {
                    assembly.SetMachine(machines[SelectedMachine]);
                    assembly.SelectNext();
                }

                // B clears the assembly.
                if (ScreenManager.inputManager.GPPressed(Buttons.B))
                {
                    assembly.Clear();
                }

                // The level counter advances only after the level is written. A failed write is
                // told in a message box, and the same number stays for the next try.
                if (ScreenManager.inputManager.GPPressed(Buttons.Y))
                {
                    try
                    {
                        Player.WriteLevel(shortLevelFile.ToString(), assembly);
                        assembly.SelectFirst();
                        highestLevel++;
                        levelNum++;
                        UpdateStrings();
                        Player.UpdateLocks(levelNum);
                    }
                    catch
                    {
                        // Only one Guide dialog can be open at a time, as in the main menu's editor lock.
                        if (!Guide.IsVisible)
                            Guide.BeginShowMessageBox(ScreenManager.inputManager.CurrentPlayer, "Save Failed",
                                                      "The level could not be saved.", new[] { "OK" }, 0,
                                                      MessageBoxIcon.Error, null, null);
                    }
                }

                // Back or Start opens the in-editor menu on top, with this screen as its previous
                // one, and deactivates the editor. The return skips the rest of this frame's
                // input.
                if (ScreenManager.inputManager.GPPressed(Buttons.Back) || ScreenManager.inputManager.GPPressed(Buttons.Start))
                {
                    InEditorMenu menu = new InEditorMenu();
                    ScreenManager.AddScreen(menu);
                    menu.SetUpItems();
                    menu.DrawScreen = true;
                    menu.IsActive = true;
                    menu.PreviousScreen = this;
                    this.IsActive = false;
                    return;
                }

                // The shoulder buttons move the selected slot in the assembly. The triggers below
                // choose among the presets instead.
                if (ScreenManager.inputManager.GPPressed(Buttons.RightShoulder))
                    assembly.SelectNext();
                if (ScreenManager.inputManager.GPPressed(Buttons.LeftShoulder))
                    assembly.SelectPrev();

                // The left trigger at preset 0 wraps to preset 5, and the right trigger at 5 wraps
                // to 0.
                if (ScreenManager.inputManager.LTPressed())
                {
                    SelectedMachine--;
                    if (SelectedMachine == -1)
                        SelectedMachine = 5;
                }

                if (ScreenManager.inputManager.RTPressed())
                {
                    SelectedMachine++;
                    if (SelectedMachine == 6)
                        SelectedMachine = 0;
                }

                // The D-pad edits the highlighted preset. Up and down change a count or an angle,
                // and left and right change the type.
                if (ScreenManager.inputManager.GPUp())
                    MachineUp();

                if (ScreenManager.inputManager.GPDown())
                    MachineDown();

                if (ScreenManager.inputManager.GPLeft())
                    MachineLeft();

                if (ScreenManager.inputManager.GPRight())
                    MachineRight();
                #endregion
            }
            else
            {
                // At 3000 ms and a 16.7 ms frame, opacity drops by about 0.56 per frame, so it
                // reaches zero after about 180 frames.
                OpacityPercent -= 100.0f / showmilliseconds * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                // Once opacity reaches zero, the screen removes itself and hands activity and
                // drawing back to the PreviousScreen set in Initialize.
                if (OpacityPercent <= 0.0f)
                {
                    ScreenManager.RemoveScreen(this);
                    PreviousScreen.IsActive = true;
                    PreviousScreen.DrawScreen = true;
                }
            }
        }

        /// <summary>
        /// Setting Length to 0 empties each builder in place, so the same three instances are
        /// reused on every change.
        /// </summary>
        private void UpdateStrings()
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

        /// <summary>
        /// For a drill, the hole count cycles 1, 2, 3, 1. For a rotator, the angle goes up by one
        /// modulo 7, so it stays in 0 to 6 and 6 wraps to 0. Other types ignore the D-pad.
        /// </summary>
        private void MachineUp()
        {
            switch (machines[SelectedMachine].Type)
            {
                case Machine.MachineType.Drill:
                    machines[SelectedMachine].NumDrillHoles = machines[SelectedMachine].NumDrillHoles + 1;
                    if (machines[SelectedMachine].NumDrillHoles == 4)
                        machines[SelectedMachine].NumDrillHoles = 1;
                    break;
                case Machine.MachineType.Rotator:
                    machines[SelectedMachine].RotateAngle = (Machine.RotatorAngle)(((int)machines[SelectedMachine].RotateAngle+1)%7);
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// Reverses MachineUp. The hole count goes from 1 to 3, and a rotator angle of 0 goes to 6.
        /// </summary>
        private void MachineDown()
        {
            int angle;
            switch (machines[SelectedMachine].Type)
            {
                case Machine.MachineType.Drill:
                    machines[SelectedMachine].NumDrillHoles = machines[SelectedMachine].NumDrillHoles - 1;
                    if (machines[SelectedMachine].NumDrillHoles == 0)
                        machines[SelectedMachine].NumDrillHoles = 3;
                    break;
                case Machine.MachineType.Rotator:
                    angle = (int)machines[SelectedMachine].RotateAngle;
                    angle--;
                    if (angle == -1)
                        angle = 6;
                    machines[SelectedMachine].RotateAngle = (Machine.RotatorAngle)angle;
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// D-pad right moves to the next type value. Drill types cycle 0 to 2. Laser and paint
        /// values cycle 1 to 3, so cycling never sets them to 0.
        /// </summary>
        private void MachineRight()
        {
            int type;
            switch (machines[SelectedMachine].Type)
            {
                case Machine.MachineType.Drill:
                    type = (int)machines[SelectedMachine].TypeDrill ;
                    type++;
                    if (type > 2)
                        type = 0;
                    machines[SelectedMachine].TypeDrill = (Machine.DrillType)type;
                    break;
                case Machine.MachineType.Laser:
                    type = (int)machines[SelectedMachine].TypeLaser;
                    type++;
                    if (type > 3)
                        type = 1;
                    machines[SelectedMachine].TypeLaser = (Machine.LaserType)type;
                    break;
                case Machine.MachineType.Painter:
                    type = (int)machines[SelectedMachine].ColorPaint;
                    type++;
                    if (type > 3)
                        type = 1;
                    machines[SelectedMachine].ColorPaint = (Machine.PaintColor)type;
                    break;
                default:
                    return;
            }
        }
        /// <summary>
        /// D-pad left moves to the previous type value, with the same ranges as MachineRight.
        /// </summary>
        private void MachineLeft()
        {
            int type;
            switch (machines[SelectedMachine].Type)
            {
                case Machine.MachineType.Drill:
                    type = (int)machines[SelectedMachine].TypeDrill;
                    type--;
                    if (type < 0)
                        type = 2;
                    machines[SelectedMachine].TypeDrill = (Machine.DrillType)type;
                    break;
                case Machine.MachineType.Laser:
                    type = (int)machines[SelectedMachine].TypeLaser;
                    type--;
                    if (type < 1)
                        type = 3;
                    machines[SelectedMachine].TypeLaser = (Machine.LaserType)type;
                    break;
                case Machine.MachineType.Painter:
                    type = (int)machines[SelectedMachine].ColorPaint;
                    type--;
                    if (type < 1)
                        type = 3;
                    machines[SelectedMachine].ColorPaint = (Machine.PaintColor)type;
                    break;
                default:
                    return;
            }
        }

        #endregion

        /// <summary>
        /// Does nothing when DrawScreen is off.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (!DrawScreen)
                return;
            Game game = ScreenManager.game;
            SpriteBatch s = ScreenManager.spriteBatch;
            // The product is refreshed first so that the front and back textures fetched next show
            // the current assembly.
            assembly.UpdateProduct();
            Texture2D front = assembly.GetCurrentFront();
            Texture2D back = assembly.GetCurrentBack();
            game.GraphicsDevice.Clear(Color.Turquoise);
            s.Begin();
            #region Drawing Screen Info
            assembly.Draw();
            // The "Current" panel's left edge is 134 pixels in from the right of the safe area.
            // The front view is drawn 3 and 18 pixels inside it, and the back view 140 pixels
            // below the front.
            Vector2 pos = new Vector2(tsa.Right - 134, tsa.Top + 10);
            s.Draw(PictureManager.GetPicture("Current"), pos, Color.White);
            pos += new Vector2(3, 18);
            s.Draw(front, pos, Color.White);
            pos.Y += 140;
            s.Draw(back, pos, Color.White);
            // The bumper hints sit 300 pixels below the top of the assembly. "Previous" starts at
            // x 280, and "Next" starts at 1000 minus its text width and the icon width, so the
            // icon and text end about 2 pixels past x 1000.
            pos.X = 280.0f;
            pos.Y = assembly.Position.Y + 300;
            s.Draw(PictureManager.GetPicture("LBumper"), pos, Color.White);
            pos.X = pos.X + PictureManager.GetPicture("LBumper").Width + 2;
            pos.Y = pos.Y + 2;
            s.DrawString(fnt, "Previous", pos, Color.White);
            pos.X = 1000 - fnt.MeasureString("Next").X - PictureManager.GetPicture("RBumper").Width;
            pos.Y = assembly.Position.Y + 300;
            s.Draw(PictureManager.GetPicture("RBumper"), pos, Color.White);
            pos.X = pos.X + PictureManager.GetPicture("RBumper").Width + 2;
            pos.Y = pos.Y + 2;
            s.DrawString(fnt, "Next", pos, Color.White);

            // Six trigger and button hints run 125 pixels apart from the left edge. Each label
            // starts 32 pixels right of its icon and is centred vertically on the icon's y + 15.
            float hintSpacing = 125;

            pos.X = tsa.Left + 5;
            // The hint row ends where the preset row begins, 150 pixels above the safe-area
            // bottom.
            int y = tsa.Bottom - 150 - PictureManager.GetPicture("RTrigger").Height;
            pos.Y = y;
            s.Draw(PictureManager.GetPicture("LTrigger"), pos, Color.White);
            pos.X += 32;
            pos.Y += 15;
            pos.Y -= fnt.MeasureString("A").Y / 2;
            s.DrawString(fnt, "Previous", pos, Color.Black);
            pos.Y = y;
            pos.X += hintSpacing;
            s.Draw(PictureManager.GetPicture("X"), pos, Color.White);
            pos.X += 32;
            pos.Y += 15;
            pos.Y -= fnt.MeasureString("A").Y / 2;
            s.DrawString(fnt, "Randomize", pos, Color.Black);
            pos.Y = y;
            pos.X += hintSpacing;
            s.Draw(PictureManager.GetPicture("A"), pos, Color.White);
            pos.X += 32;
            pos.Y += 15;
            pos.Y -= fnt.MeasureString("A").Y / 2;
            s.DrawString(fnt, "Select", pos, Color.Black);
            pos.Y = y;
            pos.X += hintSpacing;
            s.Draw(PictureManager.GetPicture("B"), pos, Color.White);
            pos.X += 32;
            pos.Y += 15;
            pos.Y -= fnt.MeasureString("A").Y / 2;
            s.DrawString(fnt, "Clear", pos, Color.Black);
            pos.Y = y;
            pos.X += hintSpacing;
            s.Draw(PictureManager.GetPicture("Y"), pos, Color.White);
            pos.X += 32;
            pos.Y += 15;
            pos.Y -= fnt.MeasureString("A").Y / 2;
            s.DrawString(fnt, "Save", pos, Color.Black);
            pos.Y = y;
            pos.X += hintSpacing;
            s.Draw(PictureManager.GetPicture("RTrigger"), pos, Color.White);
            pos.X += 32;
            pos.Y += 15;
            pos.Y -= fnt.MeasureString("A").Y / 2;
            s.DrawString(fnt, "Next", pos, Color.Black);

            // The D-pad picture sits at x 625 above the hint row. Its labels are placed from its
            // origin: up centred above, left right-aligned 2 pixels to its left, right at +32, and
            // down 32 pixels below.
            pos.X = 625;
            pos.Y = y - fntSmall.MeasureString("A").Y - PictureManager.GetPicture("DPad").Height;
            s.Draw(PictureManager.GetPicture("DPad"), pos, Color.White);
            Vector2 DPadOrigin = pos;
            pos.X += 15;
            pos.X -= (fntSmall.MeasureString("Increase #").X / 2);
            pos.Y -= (fntSmall.MeasureString("A").Y);
            s.DrawString(fntSmall, "Increase #", pos, Color.Black);

            pos = DPadOrigin;
            pos.Y += 15;
            pos.X -= (fntSmall.MeasureString("Previous Type").X + 2);
            pos.Y -= (fntSmall.MeasureString("A").Y / 2);
            s.DrawString(fntSmall, "Previous Type", pos, Color.Black);
            pos = DPadOrigin;
            pos.X += 32;
            pos.Y += 15;
            pos.Y -= (fntSmall.MeasureString("A").Y / 2);
            s.DrawString(fntSmall, "Next Type", pos, Color.Black);

            pos = DPadOrigin;
            pos.Y += 32;
            pos.X += 15;
            pos.X -= (fntSmall.MeasureString("Decrease #").X / 2);
            s.DrawString(fntSmall, "Decrease #", pos, Color.Black);

            // The presets draw at their own positions with no offset. Locked presets also get a
            // lock drawn over them.
            for (int i = 0; i < 6; i++)
            {
                machines[i].Draw(Vector2.Zero);
                if (machines[i].IsLocked())
                    machines[i].DrawLock(Vector2.Zero);
            }
            // The selection marker uses the same 150-pixel step as the preset layout in
            // Initialize.
            pos = SelectionMachinesPos;
            pos.X += (150 * SelectedMachine);
            s.Draw(PictureManager.GetPicture("SelectMachine"), pos, Color.White);
            {
                // "Level" ends 10 pixels inside the right edge of the safe area, four text lines
                // above its bottom. The number is centred under the word.
                Rectangle titleSafeRectangle = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
                pos.X = titleSafeRectangle.Right - 10;
                pos.X -= fnt.MeasureString("Level").X;
                pos.Y = ScreenManager.graphicsDevice.Viewport.TitleSafeArea.Bottom;
                pos.Y -= fnt.MeasureString("Level").Y * 4;
                s.DrawString(fnt, "Level", pos, Color.White);
                pos.Y += fnt.MeasureString("Level").Y;
                pos.X += fnt.MeasureString("Level").X / 2.0f;
                pos.X -= fnt.MeasureString(LevelName.ToString()).X / 2.0f;
                s.DrawString(fnt, LevelName.ToString(), pos, Color.White);
            }
            #endregion
            s.End();
            base.Draw(gameTime);
        }
    }
}
