/*
 * Displays a tall instruction image through a fixed 664 by 500 window, scrolling it 2 pixels per
 * update while down or up is held, and goes back on B or Start.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace AssemblyLine {
	class InstructionScreen : Screen{
		Texture2D InstrScreen = PictureManager.GetPicture("Instructions");
		int InstrPos = 0;

		public void Initialize() {
		}

		public override void Update(GameTime gameTime) {
			if (!this.IsActive) return;

			Player.Update(gameTime);

			if (ScreenManager.inputManager.GPIsDown()) {
				InstrPos += 2;
				// Stops the window's bottom at the image's bottom, so a 1400-pixel-tall image
				// allows InstrPos from 0 to 900.
				if (InstrPos > InstrScreen.Height-500) InstrPos = InstrScreen.Height-500;
			}
			if (ScreenManager.inputManager.GPIsUp()) {
				InstrPos -= 2;
				if (InstrPos < 0) InstrPos = 0;
			}

			//B button.
			if (ScreenManager.inputManager.GPPressed(Buttons.B) || ScreenManager.inputManager.GPPressed(Buttons.Start)) {
				this.GoPrevious();
			}

		}

		public override void Draw(GameTime gameTime) {
			ScreenManager.spriteBatch.Begin();
			ScreenManager.spriteBatch.Draw(InstrScreen, new Vector2(308, 110), new Rectangle(0, InstrPos, 664, 500), Color.White);
			ScreenManager.spriteBatch.End();
		}
	}
}
