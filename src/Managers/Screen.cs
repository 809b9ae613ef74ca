using Microsoft.Xna.Framework;

namespace Managers
{
    /// <summary>
    /// Base of every screen. ScreenManager updates each screen it holds and draws those whose
    /// DrawScreen is set; IsActive tells the screen itself whether to take input.
    /// </summary>
    public class Screen
    {
        bool isActive;
        bool drawScreen;
        Screen previousScreen;

        public bool IsActive
        {
            get { return isActive; }
            set { isActive = value; }
        }

        public bool DrawScreen
        {
            get { return drawScreen; }
            set { drawScreen = value; }
        }

        public Screen PreviousScreen
        {
            get { return previousScreen; }
            set { previousScreen = value; }
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        /// <summary>
        /// Leaves this screen for PreviousScreen: this one is deactivated, hidden and removed, the
        /// previous one is active and drawn again.
        /// </summary>
        public void GoPrevious()
        {
            IsActive = false;
            DrawScreen = false;
            ScreenManager.RemoveScreen(this);
            PreviousScreen.IsActive = true;
            PreviousScreen.DrawScreen = true;
        }
    }
}
