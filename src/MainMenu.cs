/*
 * Builds the five-entry main menu on the Menu base class, routes each choice to a new screen or to
 * quitting, and draws the player's name and a lock next to the editor entry. SetUpItems lays the
 * entries out and links their neighbours from parallel arrays. Update handles a pending exit and
 * the Back button before passing control to base.Update. ItemSelected pushes the chosen screen and
 * deactivates the menu. Exiting from a trial that can be bought first shows TrialMenu and marks
 * the menu to quit, a mark Update drops if trial mode has ended by the time the menu is active
 * again. MenuCancel replaces the menu with StartScreen.
 */
namespace AssemblyLine
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Audio;
    using Microsoft.Xna.Framework.Content;
    using Microsoft.Xna.Framework.GamerServices;
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using Managers;

    internal class MainMenu : Menu
    {
        bool exiting = false;
        /// <summary>
        /// Holds the IAsyncResult from Guide.BeginShowMessageBox for the editor-locked notice.
        /// </summary>
        IAsyncResult MBIAR;
        /// <summary>
        /// Set in SetUpItems to 32 pixels left of the second entry, where Draw puts the lock icon.
        /// </summary>
        Vector2 LockPos;
        /// <summary>
        /// Set together with exiting when TrialMenu is shown on exit, so Update can clear both if
        /// trial mode ends.
        /// </summary>
        bool ExitWTrial;

        /// <summary>
        /// Names, Items, Up and Down are parallel arrays, index i giving an entry's name, shown
        /// text and the names above and below it; Up[0] and Down[4] wrap the list ends.
        /// </summary>
        string[] Names = {
                             "Play", "Editor", "Instructions",
                             "Credits", "Exit"
                         };

        string[] Items = {
                             "Play Assembly Line", "Level Editor", "Instructions",
                             "Credits", "Exit"
                         };

        string[] Up = { "Exit", "Play", "Editor", "Instructions", "Credits" };

        string[] Down = { "Editor", "Instructions", "Credits", "Exit", "Play" };

        public override void SetUpItems()
        {
            int X;
            int Y = 300;
            for (int i = 0; i < Items.Length; i++)
            {
                // Each entry is centred on X 640 by its measured width, rows are 50 pixels apart
                // from Y 300, so the fifth entry is at Y 500.
                X = 640 - (int) (ItemFont.MeasureString(Items[i]).X / 2);
                AddItem(Names[i], Items[i], Up[i], Down[i], "", "", X, Y);
                if (i == 1)
                {
                    LockPos = new Vector2(X - 32, Y);
                }
                Y += 50;
            }
            SetSelected(Names[0]);

            SelectButton = Buttons.A;
            CancelButton = Buttons.B;
        }

        public override void Update(GameTime gameTime)
        {
            if(!IsActive)
                return;
            Rectangle Safe = ScreenManager.graphicsDevice.Viewport.TitleSafeArea;
            MusicManager.NotifyPosition = new Vector2(640, Safe.Bottom - 25);
            // Update returns early while inactive, so this runs once the menu is active again
            // after TrialMenu; if the game is no longer in trial mode by then, the pending exit is
            // dropped and the menu stays.
            if (ExitWTrial)
            {
                if(!Guide.IsTrialMode)
                {
                    ExitWTrial = false;
                    exiting = false;
                }
            }
            Player.Update(gameTime);
            if (Player.Changed)
            {

            }
            // A pending exit shuts down sound before game.Exit; any exception from Exit is
            // discarded, and the return skips input handling for this frame.
            if (exiting)
            {
                SoundManager.Shutdown();
                try
                {
                    game.Exit();
                }
                catch
                {
                }
                return;
            }
            // MenuCancel also returns early when ScreenManager.AllowRemovals is false, so the menu
            // then stays in place.
            if (ScreenManager.inputManager.GPPressed(Buttons.Back))
            {
                // The player is kept while the menu cannot be left.
                if (ScreenManager.AllowRemovals)
                    Player.Uninitialize();
                MenuCancel();
            }
            base.Update(gameTime);
        }

        public override void ItemSelected(MenuItem Selected)
        {
            SoundManager.PlaySound("Click");
            // Cases are matched on MenuItem.Name, so the strings here must match the Names array.
            switch (Selected.Name)
            {
                case "Play":
                    LevelSelectScreen Pick = new LevelSelectScreen();
                    ScreenManager.AddScreen(Pick);
                    Pick.PreviousScreen = this;
                    Pick.IsActive = true;
                    Pick.DrawScreen = true;
                    // Initialize runs after IsActive is set to true because
                    // LevelSelectScreen.Initialize may set IsActive to false to put an
                    // UpdatingScreen in front; the other order would overwrite that.
                    Pick.Initialize();
                    IsActive = false;
                    DrawScreen = false;
                    break;
                case "Editor":
                    bool Proceed = true;
                    string Reason = null;
                    // The first failing check decides the message: trial mode, then not signed in,
                    // then GameData.HighestLevel below 101.
                    if (Guide.IsTrialMode)
                    {
                        Proceed = false;
                        Reason =
                            "The level editor is only available after purchase for a signed-in gamer who has completed all 100 levels.";
                    }
                    else if (!Player.SignedIn)
                    {
                        Proceed = false;
                        Reason =
                            "The level editor is only available to a signed-in player who has completed all 100 levels.";
                    }
                    else if (GameData.HighestLevel < 101)
                    {
                        Proceed = false;
                        StringBuilder Builder = new StringBuilder(255);
                        Builder.Append(
                            "The level editor is still locked.\nYou must complete all 100 levels to unlock it.\nYou have ");
                        // The count left is 101 minus the highest level, e.g. 96 gives "5 levels
                        // left to complete".
                        Builder.Append(101 - GameData.HighestLevel);
                        Builder.Append(" levels left to complete.");
                        Reason = Builder.ToString();
                    }
                    InputManager In = ScreenManager.inputManager;
                    if (!Proceed)
                    {
                        // For testing purposes, the player may hold both shoulder buttons to get into the editor
                        if (In.GPIsPressed(Buttons.RightShoulder) && In.GPIsPressed(Buttons.LeftShoulder))
                        {
                            // Hold left trigger down
                            GamePadTriggers Triggers = In.GPTriggers();
                            if (Triggers.Left > 0.75f)
                            {
                                // And right trigger
                                if (In.GPTriggers().Right > 0.75f)
                                {
                                    // And left stick
                                    if (In.GPIsPressed(Buttons.LeftStick))
                                    {
                                        // Only if player is not in trial
                                        if (!Guide.IsTrialMode)
                                        {
                                            // And player is signed in
                                            if (Player.SignedIn)
                                            {
                                                Proceed = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // When the editor stays locked, a one-button message box is shown and the
                    // return leaves the menu active without pushing the editor.
                    if (!Proceed)
                    {
                        if (!Guide.IsVisible)
                        {
                            List<string> o = new List<string>();
                            o.Add("OK");
                            MBIAR = Guide.BeginShowMessageBox(ScreenManager.inputManager.CurrentPlayer,
                                                              "Editor Locked", Reason, o, 0,
                                                              MessageBoxIcon.Alert, null, null);
                            return;
                        }
                    }

                    EditorScreen NewScreen = new EditorScreen();
                    ScreenManager.AddScreen(NewScreen);
                    // The editor receives this menu through Initialize rather than a
                    // PreviousScreen property.
                    NewScreen.Initialize(this);
                    IsActive = false;
                    DrawScreen = false;
                    break;
                case "Instructions":

                    // Unlike the other cases, this one leaves the menu's DrawScreen unchanged.
                    InstructionScreen Instructions = new InstructionScreen();
                    Instructions.PreviousScreen = this;
                    Instructions.IsActive = true;
                    Instructions.DrawScreen = true;
                    IsActive = false;
                    Instructions.Initialize();
                    ScreenManager.AddScreen(Instructions);
                    break;
                case "Credits":

                    CreditScreen Credits = new CreditScreen();
                    Credits.PreviousScreen = this;
                    Credits.Initialize();
                    Credits.IsActive = true;
                    Credits.DrawScreen = true;
                    IsActive = false;
                    DrawScreen = false;
                    ScreenManager.AddScreen(Credits);
                    break;
                case "Exit":
                    // In a trial that can be bought, TrialMenu is pushed and the exit is only
                    // marked, taking effect in Update when the menu is active again; every other
                    // case falls through to quitting at once.
                    if (Guide.IsTrialMode)
                    {
                        if(Player.CanPurchase)
                        {
                            TrialMenu TM = new TrialMenu();
                            TM.SetUpItems();
                            TM.PreviousScreen = this;
                            IsActive = false;
                            TM.IsActive = true;
                            TM.DrawScreen = true;
                            ScreenManager.AddScreen(TM);
                            exiting = true;
                            ExitWTrial = true;
                            break;
                        }
                    }
                    // Sound is shut down before game.Exit, and any exception from Exit is
                    // discarded.
                    SoundManager.Shutdown();
                    try
                    {
                        game.Exit();
                    }
                        // ReSharper disable EmptyGeneralCatchClause
#pragma warning disable 168
                    catch (Exception)
#pragma warning restore 168
                    // ReSharper restore EmptyGeneralCatchClause
                    {
                    }
                    break;
            }
        }

        public override void MenuCancel()
        {
            // With removals disallowed, cancel does nothing; otherwise this menu is removed, a new
            // StartScreen takes its place, and the player is uninitialized.
            if(!ScreenManager.AllowRemovals)
                return;
            StartScreen Sct = new StartScreen();
            Sct.Initialize();
            Sct.IsActive = true;
            Sct.DrawScreen = true;
            ScreenManager.RemoveScreen(this);
            ScreenManager.AddScreen(Sct);
            Player.Uninitialize();
        }

        public override void Draw(GameTime gameTime)
        {
            // The base class draws the entries; the overlay below is drawn in its own sprite
            // batch.
            base.Draw(gameTime);
            Vector2 PlayerNameStart;
            Viewport ViewPort = ScreenManager.graphicsDevice.Viewport;
            Rectangle Safe = ViewPort.TitleSafeArea;
            PlayerNameStart = new Vector2(Safe.Right, ScreenManager.graphicsDevice.Viewport.TitleSafeArea.Bottom);
            // Subtracting the measured size puts the name's bottom-right corner at the
            // bottom-right of the title safe area.
            PlayerNameStart -= ItemFont.MeasureString(Player.Name);
            ScreenManager.spriteBatch.Begin();
            ScreenManager.spriteBatch.DrawString(ItemFont, Player.Name, PlayerNameStart, Color.Yellow);
            // The lock is drawn 30 by 30 pixels under the same three conditions that give
            // ItemSelected a reason to refuse the editor.
            if (Guide.IsTrialMode || !Player.SignedIn || GameData.HighestLevel < 101)
            {
                ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Lock"),
                                               new Rectangle((int) LockPos.X, (int) LockPos.Y, 30, 30), null, Color.White);
            }
            ScreenManager.spriteBatch.End();
        }
    }
}
