/*
 * Provides an abstract gamepad menu screen and two concrete menus. Menu keeps a list of MenuItems,
 * each linking to its neighbours by Name. Subclasses fill the list in SetUpItems and react through
 * ItemSelected and MenuCancel. Update follows the selected item's Up/Down/Left/Right names through
 * SetSelected, and fires the configured select and cancel buttons. An item must be selected before
 * the first Update, because selectedItem is read without a check. TrialMenu shows a trial notice
 * that can open the marketplace. InEditorMenu is an overlay over the editor that can return, open
 * the level manager, or leave to the screen before the editor.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace AssemblyLine
{
    abstract class Menu : Managers.Screen
    {
        /// <summary>
        /// Taken from ScreenManager.game in both constructors. The font-name setters load through
        /// it.
        /// </summary>
        protected Game game;

        public abstract void SetUpItems();
        public abstract void ItemSelected(MenuItem Selected);
        public abstract void MenuCancel();

        private SpriteFont fnt;
        private string name;
        private string title;
        private Vector2 position;
        private Color titleColor;
        private Color nonSelectColor;
        private Color selectColor1;
        private Color selectColor2;
        private Color bGColor;
        private Texture2D bGImage;
        
        private SpriteFont titleFnt;

        private List<MenuItem> Items;
        private MenuItem selectedItem;
        /// <summary>
        /// Stored as int so that -1 can mean "no button". Update skips the check while the value is
        /// -1.
        /// </summary>
        private int selectButton;
        private int cancelButton;

        #region Properties

        /// <summary>
        /// Write-only. The enum value is cast to int for storage.
        /// </summary>
        public Buttons SelectButton { set { selectButton = (int)value; } }
        public Buttons CancelButton { set { cancelButton = (int)value; } }

        public MenuItem SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; }
        }

        public SpriteFont ItemFont
        {
            get { return fnt; }
            set { fnt = value; }
        }

        public SpriteFont TitleFnt
        {
            set { titleFnt = value; }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }
        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public Color TitleColor
        {
            get { return titleColor; }
            set { titleColor = value; }
        }

        public Color NonSelectColor
        {
            get { return nonSelectColor; }
            set { nonSelectColor = value; }
        }

        public Color SelectColor1
        {
            get { return selectColor1; }
            set { selectColor1 = value; }
        }

        public Color SelectColor2
        {
            get { return selectColor2; }
            set { selectColor2 = value; }
        }

        public Color BGColor
        {
            get { return bGColor; }
            set { bGColor = value; }
        }

        public Texture2D BGImage
        {
            get { return bGImage; }
            set { bGImage = value; }
        }

        public string TitleFontName
        {
            // Loads the font at once through the content manager, so the name must be a valid
            // content path.
            set { titleFnt = game.Content.Load<SpriteFont>(value); }
        }

        public string ItemFontName
        {
            set { fnt = game.Content.Load<SpriteFont>(value); }
        }

        #endregion

        public Menu()
        {
            game = Managers.ScreenManager.game;
            position = new Vector2(0, 0);
            Items = new List<MenuItem>();
            // With -1 for both, select and cancel do nothing until a subclass assigns buttons.
            selectButton = -1;
            cancelButton = -1;
        }

        /// <summary>
        /// Loads both fonts up front instead of waiting for the name setters.
        /// </summary>
        public Menu(string TitleFontName, string ItemFontName)
        {
            game = Managers.ScreenManager.game;
            position = new Vector2(0, 0);
         
            fnt = game.Content.Load<SpriteFont>(ItemFontName);
            titleFnt = game.Content.Load<SpriteFont>(TitleFontName);

            Items = new List<MenuItem>();
        }

        /// <summary>
        /// Centres the title horizontally and offsets it from the top of the title-safe area.
        /// Example: viewport width 1280 and a title measuring 400 give X = 640 - 200 = 440. The
        /// title font and text must be set first.
        /// </summary>
        public void CenterTitle(int Y)
        { 
            // determine the size of the title
            int X;

            Viewport viewport = game.GraphicsDevice.Viewport;

            X = (int)(viewport.Width / 2 - titleFnt.MeasureString(title).X / 2.0f);
            position = new Vector2(X, (Y + game.GraphicsDevice.Viewport.TitleSafeArea.Top));
        }

        /// <summary>
        /// The colours are copied into the item when it is added, so set NonSelectColor and the
        /// select colours before calling this. Later changes do not reach items already added.
        /// Up/Down/Left/Right are item names, resolved later by SetSelected.
        /// </summary>
        public void AddItem(string name, string text, string Up, string Down, string Left, string Right, int x, int y)
        {
            MenuItem item = new MenuItem(this);
            item.Name = name;
            item.Text = text;
            item.X = x;
            item.Y = y;
            item.Up = Up;
            item.Down = Down;
            item.Left = Left;
            item.Right = Right;
            item.NonSelect = nonSelectColor;
            item.Select1 = selectColor1;
            item.Select2 = selectColor2;

            Items.Add(item);
        }

        /// <summary>
        /// Graphic items get empty text and no colours. Their position goes to ImageX/ImageY
        /// instead of X/Y.
        /// </summary>
        public void AddGraphicItem(string name, Texture2D pic, string Up, string Down, string Left, string Right, int x, int y)
        {
            MenuItem item = new MenuItem(this);
            item.Name = name;
            item.Text = "";
            item.Image = pic;
            item.ImageX = x;
            item.ImageY = y;
            item.Up = Up;
            item.Down = Down;
            item.Left = Left;
            item.Right = Right;

            Items.Add(item);
        }

        /// <summary>
        /// An empty name leaves the selection unchanged, so a "" neighbour link blocks movement in
        /// that direction. For an unknown name, every item is deselected but selectedItem keeps its
        /// old value. If several items share a name, all of them are flagged and the last one
        /// becomes selectedItem.
        /// </summary>
        public void SetSelected(string name)
        {
            if (name == "")
                return;
            foreach(MenuItem item in Items)
            {
                if (item.Name == name)
                {
                    item.Selected = true;
                    selectedItem = item;
                }
                else
                    item.Selected = false;
            }
        }

        public override void Update(GameTime gameTime)
        {
            // An inactive menu neither reads input nor updates its items.
            if (!IsActive)
                return;

            Managers.InputManager input = Managers.ScreenManager.inputManager;

            // Each direction is tested separately against the current selection. If two are
            // pressed in one frame, the second starts from the item the first one moved to.
            if (input.GPDown())
                SetSelected(selectedItem.Down);
            if (input.GPUp())
                SetSelected(selectedItem.Up);
            if (input.GPLeft())
                SetSelected(selectedItem.Left);
            if (input.GPRight())
                SetSelected(selectedItem.Right);

            // Select is handled before cancel, and both can fire in the same frame.
            if (selectButton != -1 && input.GPPressed((Buttons)selectButton))
                ItemSelected(selectedItem);

            if (cancelButton != -1 && input.GPPressed((Buttons)cancelButton))
                MenuCancel();

            // Items are updated every active frame, after the input has possibly changed the
            // selection.
            foreach (MenuItem item in Items)
            {
                item.Update(gameTime);
            }
            
            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the title and items over whatever is already in the frame, with no clear and no
        /// background. Overlay menus use it after drawing their own backdrop.
        /// </summary>
        public void DrawNoClear(GameTime gameTime)
        {
            if (!DrawScreen)
                return;

            Managers.ScreenManager.spriteBatch.Begin();

            Managers.ScreenManager.spriteBatch.DrawString(titleFnt, title, position, titleColor);
            foreach (MenuItem item in Items)
            {
                item.Draw();
            }

            Managers.ScreenManager.spriteBatch.End();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!DrawScreen)
                return;

            // A full draw clears to bGColor, then stretches bGImage, if any, across the viewport
            // under the text.
            game.GraphicsDevice.Clear(bGColor);
            Managers.ScreenManager.spriteBatch.Begin();

            if (bGImage != null)
            {
                Managers.ScreenManager.spriteBatch.Draw(bGImage, new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width, game.GraphicsDevice.Viewport.Height), Color.White);
            }

            Managers.ScreenManager.spriteBatch.DrawString(titleFnt, title, position, titleColor);
            foreach (MenuItem item in Items)
            {
                item.Draw();
            }

            Managers.ScreenManager.spriteBatch.End();
        }
    }

    /// <summary>
    /// A trial notice that sits over a previous screen. A removes it and reactivates that screen. B
    /// opens the marketplace if Player.CanPurchase allows, then waits for the Guide to close.
    /// </summary>
    class TrialMenu : Menu
    {
        /// <summary>
        /// Set when B is pressed. Checked each frame against Guide.IsVisible to know when to
        /// return.
        /// </summary>
        bool inPurchase = false;

        public override void SetUpItems()
        {
            //===========================================================================
            // Setup the look of the menu
            //================================
            // Title and Items, only use items if need something else
            TitleFontName = "Fonts/Augustus24";
            Title = "";
            TitleColor = Color.Yellow;
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            // Once the marketplace Guide is no longer showing, the menu goes back and
            // reinitialises Player with false. If CanPurchase was false, the Guide never opens, so
            // this runs on the next frame.
            if (inPurchase && !Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
            {
                GoPrevious();
                Player.Initialize(false);
            }

            if (Managers.ScreenManager.inputManager.GPPressed(Buttons.A))
            {
                // A bypasses GoPrevious: it reactivates the previous screen directly and removes
                // this one.
                PreviousScreen.IsActive = true;
                Managers.ScreenManager.RemoveScreen(this);
            }
            else if (Managers.ScreenManager.inputManager.GPPressed(Buttons.B))
            {
                if (Player.CanPurchase)
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(Managers.ScreenManager.inputManager.CurrentPlayer);
                inPurchase = true;
            }
        }

        public override void ItemSelected(MenuItem Selected) { }

        public override void MenuCancel()
        {
            // Set the IsActive flags
            IsActive = false;
            PreviousScreen.IsActive = true;
            PreviousScreen.DrawScreen = true;

            // Return to my parent level
            Managers.ScreenManager.RemoveScreen(this);
        }

        public override void Draw(GameTime gameTime)
        {
            if (!DrawScreen)
                return;

            // The trial image is centred on (640,360). DrawNoClear then adds the title, which
            // SetUpItems sets to empty.
            Texture2D pic = Managers.PictureManager.GetPicture("TrialScreen");
            Managers.ScreenManager.spriteBatch.Begin();
            Vector2 picSize = new Vector2(pic.Width, pic.Height);
            Vector2 center = new Vector2(640, 360) - (picSize / 2.0f);
            Managers.ScreenManager.spriteBatch.Draw(pic, center, Color.White);
            Managers.ScreenManager.spriteBatch.End();

            DrawNoClear(gameTime);
        }
    }

    class InEditorMenu : Menu
    {
        /// <summary>
        /// Items, Names, Up and Down are parallel arrays read with the same index. The Up and Down
        /// links wrap around: Up from Return goes to Menu, and Down from Menu goes back to Return.
        /// </summary>
        static string[] Items = new string[] {"Return to Editor",
                                             "Level Manager",
                                             "Exit to Menu"};
        static string[] Names = new string[] {"Return",
                                             "Manager",
                                             "Menu"};
        static string[] Up = new string[] {"Menu", "Return", "Manager"};
        static string[] Down = new string[] {"Manager", "Menu", "Return"};

        public override void SetUpItems()
        {
            //===========================================================================
            // Setup the look of the menu
            //================================
            // Title and Items, only use items if need something else
            TitleFontName = "Fonts/KingRichard14";
            ItemFontName = "Fonts/MenuItemsFont";
            Title = "";

            // Colors for the selections
            SelectColor1 = Color.Red;
            SelectColor2 = Color.Yellow;
            NonSelectColor = Color.Navy;

            // Loop through the item
            int Y = 300;
            // Each item is centred on X = 640 using its measured width. The rows are 35 pixels
            // apart, at Y = 300, 335 and 370.
            for (int i = 0; i < Items.Length; i++)
            {
                int X = 640 - (int)(ItemFont.MeasureString(Items[i]).X / 2.0f);
                AddItem(Names[i], Items[i], Up[i], Down[i], "", "", X, Y);
                Y += 35;
            }

            // Called after the items exist, so "Return" can be found and selectedItem is set
            // before Update reads it.
            SetSelected("Return");
            SelectButton = Buttons.A;
            CancelButton = Buttons.B;
        }

        public override void Update(GameTime gameTime)
        {
            if (!IsActive)
                return;

            // Back leads to the same MenuCancel that the B cancel button reaches through
            // base.Update.
            if (Managers.ScreenManager.inputManager.GPPressed(Buttons.Back))
                MenuCancel();

            base.Update(gameTime);
        }

        public override void ItemSelected(MenuItem Selected)
        {
            Managers.SoundManager.PlaySound("Click");

            switch (Selected.Name)
            {
                case "Return":
                    // Return: hides and removes this overlay and reactivates the editor
                    // underneath.
                    PreviousScreen.IsActive = true;
                    IsActive = false;
                    DrawScreen = false;
                    Managers.ScreenManager.RemoveScreen(this);
                    break;
                case "Manager":
                    // The level manager takes this menu's place. It gets the editor as its
                    // PreviousScreen, so leaving it lands back in the editor. If Initialize leaves
                    // good false, the manager is removed again and this menu goes back instead.
                    LevelManagerScreen managerScreen = new LevelManagerScreen();
                    Managers.ScreenManager.AddScreen(managerScreen);
                    managerScreen.Initialize();
                    if (!managerScreen.good)
                    {
                        Managers.ScreenManager.RemoveScreen(managerScreen);
                        GoPrevious();
                    }
                    else
                    {
                        managerScreen.IsActive = true;
                        managerScreen.DrawScreen = true;
                        managerScreen.PreviousScreen = PreviousScreen;
                        // While the manager is shown, the editor is hidden and marked with
                        // HadUpdate. The cast requires PreviousScreen to be an EditorScreen.
                        PreviousScreen.DrawScreen = false;
                        ((EditorScreen)PreviousScreen).HadUpdate = true;
                        Managers.ScreenManager.RemoveScreen(this);
                    }
                    break;
                case "Menu":
                    // Menu: reaches two screens back, to the screen that opened the editor. It
                    // reactivates that screen, then removes both this overlay and the editor.
                    Managers.Screen Editor = PreviousScreen;
                    Managers.Screen Selection = Editor.PreviousScreen;
                    Selection.IsActive = true;
                    Selection.DrawScreen = true;
                    Managers.ScreenManager.RemoveScreen(this);
                    Managers.ScreenManager.RemoveScreen(Editor);
                    break;
            }
        }

        // If they press B or Back
        public override void MenuCancel()
        {
            GoPrevious();
        }

        public override void Draw(GameTime gameTime)
        {
            if (!DrawScreen)
                return;

            Managers.ScreenManager.spriteBatch.Begin();

            // A panel at (440,160) with alpha 220 of 255 lets the frame behind show through
            // slightly. DrawNoClear then draws the items on top.
            Managers.ScreenManager.spriteBatch.Draw(Managers.PictureManager.GetPicture("MenuBack"), new Vector2(440, 160), Color.FromNonPremultiplied(255,255,255,220));
            Managers.ScreenManager.spriteBatch.End();
            DrawNoClear(gameTime);
        }
    }
}
