/*
 * Runs one level of an assembly-line puzzle: the player picks from six configurable machines,
 * places them into the slots of an Assembly, runs it, and sees whether the product matches the
 * desired one. Update works as a state machine over the flags assemblyRunning, showingResult and
 * doubleCheck (editing, running, result, confirmation), and Draw reads the same flags to choose
 * which hints and panels to show. Initialize must run before LevelNum is set, since the setter
 * uses the string builders and the assembly that Initialize creates. Setting ShowMilliseconds
 * starts a fade, after which the screen removes itself and reactivates its previous screen.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Design;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Managers;

namespace AssemblyLine
{
    /// <summary>
    /// This class will manage playing the game.
    /// </summary>
    class GameScreen : Screen
    {
        #region Vars

        /// <summary>
        /// While true, Update skips all input and game logic and only lowers OpacityPercent; in
        /// this class it is set only by the ShowMilliseconds setter.
        /// </summary>
        bool Fading;
        /// <summary>
        /// Goes from 100 down during the fade; at or below 0 the screen removes itself.
        /// </summary>
        float OpacityPercent = 100;
        /// <summary>
        /// Total fade duration in milliseconds. The getter below returns the share still remaining:
        /// with 3000 and OpacityPercent at 40 it returns 3000 / 100 * 40 = 1200.
        /// </summary>
        float showmilliseconds = 3000;
        public float ShowMilliseconds
        {
            get
            {
                return showmilliseconds / 100f * OpacityPercent;
            }
            set
            {
                // Assigning any value, even the current one, starts the fade.
                showmilliseconds = value;
                Fading = true;
            }
        }
        SpriteFont fnt;
        SpriteFont fntSmall;

        /// <summary>
        /// Index into machines of the palette entry that A places; the trigger handling in Update
        /// keeps it in 0..5.
        /// </summary>
        int SelectedMachine;
        /// <summary>
        /// The six palette machines shown below the line, one per type; the D-pad edits the
        /// settings of the selected one.
        /// </summary>
        Machine[] machines = new Machine[6];

        Assembly assembly;
        Vector2 SelectionMachinesPos;

        int levelNum = 1;
        /// <summary>
        /// Setting the level rebuilds the file names, refreshes the player's locks and loads the
        /// level into the assembly. levelLoaded records the load result, which Update checks so the
        /// screen calls GoPrevious when no further level loads.
        /// </summary>
        public int LevelNum
        {
            get
            {
                return levelNum;
            }
            set
            {
                levelNum = value;
                UpdateStrings();
                Player.UpdateLocks(levelNum);
                // A level file under the content folder is loaded by its full path; otherwise the
                // short name, such as "4.Level", goes to the custom-level loader.
                if (FileExistsContent(levelNum)){
                    levelLoaded = assembly.LoadLevel(LevelFile.ToString());
                }
                else
                {
                    levelLoaded = assembly.LoadCustomLevel(shortLevelFile.ToString());
                }
            }
        }
        StringBuilder LevelName;
        StringBuilder LevelFile;
        StringBuilder shortLevelFile;

        /// <summary>
        /// Update's states: assemblyRunning while the line runs, showingResult while the result
        /// picture is up, and doubleCheck while the confirmation picture is up inside the result
        /// state. success holds whether the last run made the desired product.
        /// </summary>
        bool assemblyRunning;
        bool showingResult;
        bool success;
        bool doubleCheck;
        /// <summary>
        /// Picture chosen when a run ends: Success, SuccessUnlock or Failure.
        /// </summary>
        Texture2D resultPic;
        bool levelLoaded;
        /// <summary>
        /// Title-safe area captured in Initialize; Draw uses it to place the running-mode hints.
        /// </summary>
        Rectangle tsa;
        /// <summary>
        /// Set when Player reports a change and cleared once Player.IsReady, so player data is
        /// reloaded only after the device is ready.
        /// </summary>
        bool waitForDevice;
        
        /// <summary>
        /// Checks whether the level's file exists at "Content/Levels/Products/&lt;level&gt;.Level".
        /// It reuses the shared string builders by briefly switching levelNum to the requested
        /// level, so both levelNum and the strings are restored before returning; the LevelNum
        /// setter relies on LevelFile matching the current level afterwards.
        /// </summary>
        public bool FileExistsContent(int level)
        {
            bool fileExists = false;
            int start = levelNum;
            levelNum = level;
            UpdateStrings();
            if (System.IO.File.Exists(LevelFile.ToString()))
            {
                fileExists = true;
            }
            levelNum = start;
            UpdateStrings();
            return fileExists;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must be called before LevelNum is set or Update runs, because it creates the assembly,
        /// the machines and the string builders those use.
        /// </summary>
        public void Initialize(){

            tsa = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;

            ContentManager content = ScreenManager.game.Content;

            fnt = content.Load<SpriteFont>("Fonts/KingRichard20");
            fntSmall = content.Load<SpriteFont>("Fonts/DPadFont");

            assembly = new Assembly();
            assembly.Position = new Vector2(280f, tsa.Top + 5);
            assembly.DrawSelected = true;

            // The palette row sits 150 px above the bottom of the title-safe area.
            SelectionMachinesPos = new Vector2(205f, tsa.Bottom - 150);

            Vector2 pos = SelectionMachinesPos;

            // Places the six machines 150 px apart from x = 205, giving x = 205, 355, 505, 655,
            // 805 and 955; Draw places the selection marker with the same 150 px step.
            for (int i = 0; i < 6; i++ )
            {
                machines[i] = new Machine(assembly);
                machines[i].Position = pos;
                machines[i].State = Machine.MachineState.Idle;
                pos.X += 150f;
            }
            // Sets each slot's type and starting settings; the D-pad methods later cycle these
            // settings within their ranges.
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

            // Capacities only; UpdateStrings fills the builders each time the level changes.
            LevelName = new StringBuilder(3);
            LevelFile = new StringBuilder(30);
            shortLevelFile = new StringBuilder(30);
        }

        /// <summary>
        /// Updates the screen.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Update(GameTime gameTime)
        {

            // Nothing updates while another screen is active or the system guide covers the game.
            if (!IsActive || Guide.IsVisible)
            {
                return;
            }

            Rectangle tsa = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
            // Places music notifications centered on a 1280-wide layout, 25 px below the top of
            // the title-safe area.
            MusicManager.NotifyPosition = new Vector2(1280 / 2, (tsa.Top + 25));

            if (!Fading)
            {
                // Player is polled every frame while the screen is not fading.
                Player.Update(gameTime);
                if (Player.Changed)
                {
                    waitForDevice = true;
                }
                if (waitForDevice)
                {
                    if (Player.IsReady)
                    {
                        waitForDevice = false;
                        Player.Load();
                        // After reloading, a player whose highest level is below the current one
                        // cannot stay in it, so the screen calls GoPrevious and stops this update.
                        if (Player.HighestLevel < LevelNum)
                        {
                            GoPrevious();
                            return;
                        }
                    }
                }
                // Editing and result states take input here; the running state is handled in the
                // else branch.
                if (!assemblyRunning)
                {
                    if (showingResult)
                    {
                        // Confirmation state: B returns to play, moving on to the next level after
                        // a success, and A calls GoPrevious.
                        if (doubleCheck)
                        {
                            if (ScreenManager.inputManager.GPPressed(Buttons.B))
                            {
                                showingResult = doubleCheck = false;
                                // After a success the next level loads and the line starts empty,
                                // with the first slot and the first palette machine selected.
                                // HighestLevel was already raised when B was first pressed on the
                                // result picture.
                                if (success)
                                {
                                    LevelNum++;
                                    // When the next level fails to load, the screen calls
                                    // GoPrevious; the assembly is still cleared below.
                                    if (!levelLoaded)
                                    {
                                        GoPrevious();
                                    }
                                    assembly.Clear();
                                    assembly.SelectFirst();
                                    SelectedMachine = 0;
                                }
                            }
                            if (ScreenManager.inputManager.GPPressed(Buttons.A))
                            {
                                showingResult = doubleCheck = false;
                                GoPrevious();
                                return;
                            }
                        }
                        else
                        {
                            // Called every frame while the result picture is up.
                            SoundManager.StopAll();
                            // B first records progress if the player just beat their highest
                            // level, then asks for confirmation through the doubleCheck state.
                            if (ScreenManager.inputManager.GPPressed(Buttons.B))
                            {
                                if (success)
                                {
                                    // Only beating the highest level so far raises it: at
                                    // HighestLevel 3, winning level 3 makes it 4 and saves, while
                                    // winning level 2 saves nothing.
                                    if (LevelNum == Player.HighestLevel)
                                    {
                                        Player.HighestLevel++;
                                        Player.Save();
                                    }
                                }
                                doubleCheck = true;
                            }
                            // A after a failure returns to editing with the placed machines kept.
                            // After a success it records progress, loads the next level and resets
                            // the selection, the same as pressing B and then confirming with B.
                            if (ScreenManager.inputManager.GPPressed(Buttons.A))
                            {
                                if (!success)
                                {
                                    showingResult = false;
                                    return;
                                }
                                if (LevelNum == Player.HighestLevel)
                                {
                                    Player.HighestLevel++;
                                    Player.Save();
                                }
                                LevelNum++;
                                if (!levelLoaded)
                                {
                                    GoPrevious();
                                }
                                assembly.Clear();
                                showingResult = false;
                                assembly.SelectFirst();
                                SelectedMachine = 0;
                                return;
                            }
                        }
                    }
                    else
                    {
                        // Start or Back opens the in-game menu, which gets this screen as its
                        // previous screen; this screen goes inactive, so its Update returns early
                        // until it is reactivated.
                        if (
                            ScreenManager.inputManager.GPPressed(Buttons.Start)
                            || ScreenManager.inputManager.GPPressed(Buttons.Back)
                            )
                        {
                            InGameMenu igm = new InGameMenu();
                            igm.SetUpItems();
                            igm.PreviousScreen = this;
                            igm.IsActive = true;
                            igm.DrawScreen = true;
                            this.IsActive = false;
                            ScreenManager.AddScreen(igm);
                            return;
                        }
                        // A places the selected palette machine into the assembly's current slot
                        // and moves on to the next slot; locked machines, which Draw marks with a
                        // lock, cannot be placed.
                        if (ScreenManager.inputManager.GPPressed(Buttons.A) && !machines[SelectedMachine].IsLocked())
                        {
                            assembly.SetMachine(machines[SelectedMachine]);
                            assembly.SelectNext();
                        }
                        if (ScreenManager.inputManager.GPPressed(Buttons.B))
                        {
                            assembly.Clear();
                        }
                        // X starts the run; from the next frame Update takes the running branch
                        // until the assembly stops.
                        if (ScreenManager.inputManager.GPPressed(Buttons.X))
                        {
                            assembly.Start();
                            assemblyRunning = true;
                        }
                        // The shoulder buttons move the assembly's slot selection.
                        if (ScreenManager.inputManager.GPPressed(Buttons.RightShoulder))
                        {
                            assembly.SelectNext();
                        }
                        if (ScreenManager.inputManager.GPPressed(Buttons.LeftShoulder))
                        {
                            assembly.SelectPrev();
                        }
                        // The triggers cycle the palette selection with wraparound: 0 - 1 gives 5,
                        // and 5 + 1 gives 0.
                        if (ScreenManager.inputManager.LTPressed())
                        {
                            SelectedMachine--;
                            if (SelectedMachine == -1)
                            {
                                SelectedMachine = 5;
                            }
                        }
                        if (ScreenManager.inputManager.RTPressed())
                        {
                            SelectedMachine++;
                            if (SelectedMachine == 6)
                            {
                                SelectedMachine = 0;
                            }
                        }
                        // The D-pad changes the settings of the selected palette machine; each
                        // method leaves alone the types it has no setting for.
                        if (ScreenManager.inputManager.GPUp())
                        {
                            MachineUp();
                        }
                        if (ScreenManager.inputManager.GPDown())
                        {
                            MachineDown();
                        }
                        if (ScreenManager.inputManager.GPLeft())
                        {
                            MachineLeft();
                        }
                        if (ScreenManager.inputManager.GPRight())
                        {
                            MachineRight();
                            return;
                        }
                    }
                }
                else
                {
                    // Held triggers speed up the run by updating the assembly several times per
                    // frame: the left trigger gives 2 updates, the right gives 4, and both give 2
                    // * 4 = 8, each with the same gameTime.
                    int NumUpdates = 1;
                    if (ScreenManager.inputManager.Triggers.Left > 0.5)
                    {
                        NumUpdates *= 2;
                    }
                    if (ScreenManager.inputManager.Triggers.Right > 0.5)
                    {
                        NumUpdates *= 4;
                    }
                    for (int i = 0; i < NumUpdates; i++)
                    {
                        assembly.Update(gameTime);
                    }
                    // B is labelled Skip in Draw; it resets the assembly.
                    if (ScreenManager.inputManager.GPPressed(Buttons.B))
                    {
                        assembly.Reset();
                    }
                    // Once the assembly stops, the result is chosen from CorrectProduct, and the
                    // next frame goes to the result branch.
                    if (!assembly.Running)
                    {
                        assemblyRunning = false;
                        showingResult = true;
                        if (assembly.CorrectProduct)
                        {
                            // A success that unlocks something at the next level shows the
                            // SuccessUnlock picture instead.
                            if (Player.HasUnlocks(LevelNum + 1))
                            {
                                resultPic = PictureManager.GetPicture("SuccessUnlock");
                            }
                            else
                            {
                                resultPic = PictureManager.GetPicture("Success");
                            }
                            
                            success = true;
                        }
                        else
                        {
                            resultPic = PictureManager.GetPicture("Failure");
                            success = false;
                        }
                    }
                }
            }
            else
            {
                // The step is 100 / showmilliseconds per elapsed millisecond, so the fade takes the
                // set time. With 3000 ms a 16 ms frame removes about 0.53.
                OpacityPercent -= (100 / showmilliseconds * (float)gameTime.ElapsedGameTime.TotalMilliseconds);
                // The screen removes itself and reactivates the previous screen so that it updates
                // and draws again.
                if (OpacityPercent <= 0)
                {
                    ScreenManager.RemoveScreen(this);
                    this.PreviousScreen.IsActive = true;
                    this.PreviousScreen.DrawScreen = true;
                }
            }
        }
        
        /// <summary>
        /// Updates the strings used for which level to load.
        /// </summary>
        void UpdateStrings()
        {
            // Setting Length to 0 empties each builder so it is refilled in place. For level 7 the
            // results are "7", "Content/Levels/Products/7.Level" and "7.Level".
            LevelName.Length = 0;
            LevelName.Append(levelNum);
            LevelFile.Length = 0;
            LevelFile.Append("Content/Levels/Products/");
            LevelFile.Append(levelNum);
            LevelFile.Append(".Level");

            // The short name is what LoadCustomLevel receives when no content file exists.
            shortLevelFile.Length = 0;
            shortLevelFile.Append(levelNum);
            shortLevelFile.Append(".Level");
        }

        /// <summary>
        /// Tells the selected machine to go up.
        /// </summary>
        void MachineUp()
        {
            // Only drills and rotators have a setting that up and down change; other types are
            // left as they are.
            switch (machines[SelectedMachine].Type)
            {
                case Machine.MachineType.Drill:
                    // The hole count cycles 1, 2, 3 and then back to 1.
                    machines[SelectedMachine].NumDrillHoles++;
                    if (machines[SelectedMachine].NumDrillHoles == 4)
                    {
                        machines[SelectedMachine].NumDrillHoles = 1;
                    }
                    break;
                case Machine.MachineType.Rotator:
                    // The rotator angle steps through the values 0 to 6 and wraps: 6 + 1 = 7, and
                    // 7 % 7 = 0.
                    machines[SelectedMachine].RotateAngle = (Machine.RotatorAngle)
                    (((int)machines[SelectedMachine].RotateAngle + 1) % 7);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tells the selected machine to go down.
        /// </summary>
        void MachineDown()
        {
            switch (machines[SelectedMachine].Type)
            {
                case Machine.MachineType.Drill:
                    // The hole count cycles down 3, 2, 1 and then back to 3.
                    machines[SelectedMachine].NumDrillHoles--;
                    if (machines[SelectedMachine].NumDrillHoles == 0)
                    {
                        machines[SelectedMachine].NumDrillHoles = 3;
                    }
                    break;
                case Machine.MachineType.Rotator:
                    // Steps the angle down with the reverse wrap of MachineUp: 0 goes to -1, which
                    // becomes 6.
                    int angle = (int)machines[SelectedMachine].RotateAngle;
                    angle--;
                    if (angle == -1)
                    {
                        angle = 6;
                    }
                    machines[SelectedMachine].RotateAngle = (Machine.RotatorAngle)
                        angle;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tells the selected machine to go right.
        /// </summary>
        void MachineRight()
        {
            int type;
            // Only drills, lasers and painters have a type that left and right change.
            switch (machines[SelectedMachine].Type)
            {
                case Machine.MachineType.Drill:
                    // Drill types cycle through 0, 1 and 2, so 2 + 1 becomes 0.
                    type = (int)machines[SelectedMachine].TypeDrill;
                    type++;
                    if (type > 2)
                    {
                        type = 0;
                    }
                    machines[SelectedMachine].TypeDrill =
                        (Machine.DrillType)type;
                    break;
                case Machine.MachineType.Laser:
                    // Laser types cycle through 1, 2 and 3 and skip 0, so 3 + 1 becomes 1.
                    type = (int)machines[SelectedMachine].TypeLaser;
                    type++;
                    if (type > 3)
                    {
                        type = 1;
                    }
                    machines[SelectedMachine].TypeLaser =
                        (Machine.LaserType)type;
                    break;
                case Machine.MachineType.Painter:
                    // Paint colours use the same 1 to 3 range as lasers.
                    type = (int)machines[SelectedMachine].ColorPaint;
                    type++;
                    if (type > 3)
                    {
                        type = 1;
                    }
                    machines[SelectedMachine].ColorPaint =
                        (Machine.PaintColor)type;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Tells the selected machine to go left.
        /// </summary>
        void MachineLeft()
        {
            int type;
            switch (machines[SelectedMachine].Type)
            {
                case Machine.MachineType.Drill:
                    type = (int)machines[SelectedMachine].TypeDrill;
                    type--;
                    // This is the reverse of MachineRight, with the same ranges: drill 0..2, and
                    // laser and paint 1..3.
                    if (type < 0)
                    {
                        type = 2;
                    }
                    machines[SelectedMachine].TypeDrill =
                        (Machine.DrillType)type;
                    break;
                case Machine.MachineType.Laser:
                    type = (int)machines[SelectedMachine].TypeLaser;
                    type--;
                    if (type < 1)
                    {
                        type = 3;
                    }
                    machines[SelectedMachine].TypeLaser =
                        (Machine.LaserType)type;
                    break;
                case Machine.MachineType.Painter:
                    type = (int)machines[SelectedMachine].ColorPaint;
                    type--;
                    if (type < 1)
                    {
                        type = 3;
                    }
                    machines[SelectedMachine].ColorPaint =
                        (Machine.PaintColor)type;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws the screen.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            Game game = ScreenManager.game;
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            // UpdateProduct runs before the four product textures for this frame are fetched.
            assembly.UpdateProduct();
            int ScreenHeight;
            Texture2D desiredFront = assembly.GetDesiredFront();
            Texture2D desiredBack = assembly.GetDesiredBack();
            Texture2D currentFront = assembly.GetCurrentFront();
            Texture2D currentBack = assembly.GetCurrentBack();
            int ScreenWidth = 0;

            //Actual Drawing Code
            game.GraphicsDevice.Clear(Color.Turquoise);

            spriteBatch.Begin();
            ScreenWidth = game.GraphicsDevice.Viewport.Width;
            ScreenHeight = game.GraphicsDevice.Viewport.Height;
            // The slot highlight shows only while the assembly is not running.
            assembly.DrawSelected = !assembly.Running;
            assembly.Draw();
            // Editing state: desired product panel, button hints, D-pad hints and the machine
            // palette.
            if (!assemblyRunning && !showingResult)
            {
                // The desired panel sits 134 px left of the title-safe right edge; its front
                // picture is drawn 3 px right of and 18 px below the panel, and the back 140 px
                // below the front.
                Vector2 pos = new Vector2(ScreenManager.graphicsDevice.Viewport.
                    TitleSafeArea.Right - 134, 
                        ScreenManager.graphicsDevice.Viewport.TitleSafeArea.Top + 10);
                spriteBatch.Draw(PictureManager.GetPicture("Desired"),
                    pos,
                    Color.White);
                pos.X += 3;
                pos.Y += 18;
                spriteBatch.Draw(desiredFront, pos, Color.White);
                pos.Y += 140;
                spriteBatch.Draw(desiredBack, pos, Color.White);
                
                // Bumper hints sit 300 px below the assembly, the left one aligned with the
                // assembly's left edge.
                pos.X = assembly.Position.X;
                pos.Y = assembly.Position.Y + 300;

                spriteBatch.Draw(PictureManager.GetPicture("LBumper"),
                    pos,
                    Color.White);
                pos.X += (PictureManager.GetPicture("LBumper").Width + 2);
                pos.Y += 2;

                spriteBatch.DrawString(fnt, "Previous", pos, Color.White);

                // The right bumper hint is placed so its label ends near x = 1000: it starts at
                // 1000 minus the label and icon widths, and the label begins 2 px after the icon,
                // so it ends at 1002.
                pos.X = 1000 - fnt.MeasureString("Next").X - PictureManager.
                    GetPicture("RBumper").Width;
                pos.Y = assembly.Position.Y + 300;
                spriteBatch.Draw(PictureManager.GetPicture("RBumper"),
                    pos,
                    Color.White);
                pos.X += (PictureManager.GetPicture("RBumper").Width + 2);
                pos.Y += 2;
                spriteBatch.DrawString(fnt, "Next", pos, Color.White);

                float hintSpacing = 125;

                pos.X = SelectionMachinesPos.X;
                // The hint row sits just above the palette, the trigger icon's height plus 2 px
                // above it.
                int y = (int)SelectionMachinesPos.Y - PictureManager.
                    GetPicture("RTrigger").Height - 2;
                pos.Y = y;
                spriteBatch.Draw(PictureManager.GetPicture("LTrigger"), pos,
                    Color.White);
                pos.X += 32;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fnt, "Previous", pos, Color.Black);

                pos.Y = y;
                pos.X += hintSpacing;
                spriteBatch.Draw(PictureManager.GetPicture("X"), pos,
                    Color.White);
                pos.X += 32;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fnt, "Run Line", pos, Color.Black);

                pos.Y = y;
                pos.X += hintSpacing;
                spriteBatch.Draw(PictureManager.GetPicture("A"), pos,
                    Color.White);
                pos.X += 32;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fnt, "Select", pos, Color.Black);

                pos.Y = y;
                pos.X += hintSpacing;
                spriteBatch.Draw(PictureManager.GetPicture("B"), pos,
                    Color.White);
                pos.X += 32;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fnt, "Clear", pos, Color.Black);

                pos.Y = y;
                pos.X += hintSpacing;
                spriteBatch.Draw(PictureManager.GetPicture("Back"), pos,
                    Color.White);
                pos.X += 32;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fnt, "Exit", pos, Color.Black);

                pos.Y = y;
                pos.X += hintSpacing;
                spriteBatch.Draw(PictureManager.GetPicture("RTrigger"), pos,
                    Color.White);
                pos.X += 32;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fnt, "Next", pos, Color.Black);

                // The D-pad icon sits at x = 660 above the hint row, leaving room for one line of
                // small text between them; its four labels are placed around it relative to
                // dpadPos.
                pos.X = 660;
                pos.Y = y;
                pos.Y -= fntSmall.MeasureString("A").Y + PictureManager.
                    GetPicture("DPad").Height;
                spriteBatch.Draw(PictureManager.GetPicture("DPad"), pos,
                    Color.White);
                Vector2 dpadPos = pos;
                pos.X += 15;
                // The up label is centered on a point 15 px into the icon and drawn one small-font
                // line above it.
                pos.X -= fntSmall.MeasureString("Increase #").X / 2;
                pos.Y -= fntSmall.MeasureString("A").Y;
                spriteBatch.DrawString(fntSmall, "Increase #", pos, Color.Black);

                pos = dpadPos;
                pos.Y += 15;
                // The left label is right-aligned so it ends 2 px before the icon.
                pos.X -= fntSmall.MeasureString("Previous Type").X + 2;
                pos.Y -= fntSmall.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fntSmall, "Previous Type", pos,
                    Color.Black);
                pos = dpadPos;
                pos.X += 32;
                pos.Y += 15;
                pos.Y -= fntSmall.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fntSmall, "Next Type", pos, Color.Black);

                pos = dpadPos;
                pos.Y += 32;
                pos.X += 15;
                pos.X -= fntSmall.MeasureString("Decrease #").X / 2;
                spriteBatch.DrawString(fntSmall, "Decrease #", pos, Color.Black);

                // Machines draw at their own positions with a zero offset; locked ones also get
                // the lock overlay, matching the lock check in Update.
                for (int i=0; i<6; i++)
                {
                    machines[i].Draw(Vector2.Zero);
                    if (machines[i].IsLocked())
                    {
                        machines[i].DrawLock(Vector2.Zero);
                    }
                }

                pos = SelectionMachinesPos;
                // The marker goes on the selected machine's slot, using the same 150 px step as
                // Initialize.
                pos.X += 150 * SelectedMachine;
                spriteBatch.Draw(PictureManager.GetPicture("SelectMachine"),
                    pos, Color.White);
            }
            else if (!showingResult)
            {
                // Running state: Skip, Speed x 2 and Speed x 4 hints around x = 640, 310 px below
                // the title-safe top, matching the B, left-trigger and right-trigger handling in
                // Update.
                Vector2 pos = new Vector2(640, tsa.Top + 310);
                // Shifting left by half of the 35 px icon step plus the label width centers the
                // icon and label together on 640.
                pos.X -= (fnt.MeasureString("Skip").X + 35) / 2;
                spriteBatch.Draw(PictureManager.GetPicture("B"),
                    pos, Color.White);
                pos.X += 35;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("A").Y / 2;
                spriteBatch.DrawString(fnt, "Skip", pos, Color.Black);

                pos = new Vector2(640, tsa.Top + 310);
                // The Speed x 2 hint goes left of the Skip group, leaving room for its own icon
                // and label.
                pos.X -= fnt.MeasureString("Skip").X + 16;
                pos.X -= 65 + fnt.MeasureString("Speed x 2").X;
                spriteBatch.Draw(PictureManager.GetPicture("LTrigger"),
                    pos, Color.White);
                pos.X += 35;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("S").Y / 2;
                spriteBatch.DrawString(fnt, "Speed x 2", pos, Color.Yellow);

                pos = new Vector2(640, tsa.Top + 310);
                // The Speed x 4 hint starts 35 px past the right end of the Skip group.
                pos.X += (fnt.MeasureString("Skip").X + 35) / 2 + 35;
                spriteBatch.Draw(PictureManager.GetPicture("RTrigger"),
                    pos, Color.White);
                pos.X += 35;
                pos.Y += 15;
                pos.Y -= fnt.MeasureString("S").Y / 2;
                spriteBatch.DrawString(fnt, "Speed x 4", pos, Color.Yellow);
            }

            
            if (showingResult)
            {
                if (doubleCheck)
                {
                    // Centers the confirmation picture on a 1280 x 720 layout.
                    Vector2 pos = new Vector2(1280 / 2, 720 / 2);
                    Texture2D pic = PictureManager.GetPicture("Sure");
                    pos.X -= pic.Width / 2;
                    pos.Y -= pic.Height / 2;
                    spriteBatch.Draw(pic, pos, Color.White);
                }
                else
                {
                    // The result picture is offset 332 px left and 200 px up from the viewport
                    // center. The desired product goes in its left column (x + 20) and the product
                    // that was made in its right column (x + 518), with fronts at y + 64 and backs
                    // at y + 204.
                    Vector2 pos = new Vector2((ScreenWidth / 2) - 332,
                        (ScreenHeight / 2) - 200);
                    spriteBatch.Draw(resultPic, pos, Color.White);
                    spriteBatch.Draw(currentFront, pos + new Vector2(518, 64),
                        Color.White);
                    spriteBatch.Draw(currentBack, pos + new Vector2(518, 204),
                        Color.White);
                    spriteBatch.Draw(desiredFront, pos + new Vector2(20, 64),
                        Color.White);
                    spriteBatch.Draw(desiredBack, pos + new Vector2(20, 204),
                        Color.White);

                }
            }

            // base.Draw runs after End, outside this sprite batch.
            spriteBatch.End();

            base.Draw(gameTime);
        }

        #endregion

    }
}
