/*
 * Shows a pause menu over the running game and handles each choice by walking back along the
 * PreviousScreen links. SetUpItems builds four centred items, Update lets Start close the menu,
 * and ItemSelected resumes, swaps itself for an instruction screen, or also removes screens
 * beneath it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Managers;

namespace AssemblyLine {
	class InGameMenu :Menu {
		/// <summary>
		/// The four arrays are read by the same index, so entry i of Names, Up and Down belongs to
		/// item i; Up and Down name the neighbours and wrap, so Up from Return reaches Menu and
		/// Down from Menu reaches Return.
		/// </summary>
		static string[] Items = new string[] { "Return to Game", "How to Play", "Level Selection", "Exit to Menu"};
		static string[] Names = new string[] {"Return", "Instr", "Level", "Menu"};
		static string[] Up =   new string[] {"Menu", "Return", "Instr", "Level"};
		static string[] Down = new string[] {"Instr", "Level", "Menu", "Return"};

		public override void SetUpItems() {
			TitleFontName = "Fonts/KingRichard14";
			ItemFontName = "Fonts/MenuItemsFont";
			this.Title = "";
			this.SelectColor1 = Color.Red;
			this.SelectColor2 = Color.Yellow;
			this.NonSelectColor = Color.Navy;
			int Y = 300;
			for (int i = 0; i < InGameMenu.Items.Length; i++) {
				// Centres each item on x = 640 by subtracting half its measured width; rows land
				// at y 300, 335, 370 and 405.
				int X = 640 - (int)(ItemFont.MeasureString(InGameMenu.Items[i]).X/2);
				AddItem(InGameMenu.Names[i], InGameMenu.Items[i], InGameMenu.Up[i], InGameMenu.Down[i], "", "", X, Y);
				Y += 35;
			}
			
			base.SetSelected("Return");
			this.SelectButton = Buttons.A;
			this.CancelButton = Buttons.B;
		}

		public override void Update(GameTime gameTime) {
			if (!this.IsActive) return;

			if (ScreenManager.inputManager.GPPressed(Buttons.Start)) {
				this.MenuCancel();
			}
			base.Update(gameTime);
		}

		///<summary>When a Menu Item is Selected</summary>
		public override void ItemSelected(MenuItem Selected) {
			SoundManager.PlaySound("Click");
			switch (Selected.Name) {
				case "Return": {
					GoPrevious();
					break;
				}
				case "Instr": {
					InstructionScreen Instr = new InstructionScreen();
					Instr.Initialize();
					// Handing on this menu's own PreviousScreen makes backing out of the
					// instructions land on the screen under the menu, since the menu itself is
					// removed.
					Instr.PreviousScreen = this.PreviousScreen;
					Instr.IsActive = true;
					Instr.DrawScreen = true;
					this.IsActive = false;
					ScreenManager.RemoveScreen(this);
					ScreenManager.AddScreen(Instr);
					break;
				}
				case "Level": {
					// Reactivates the screen two links back and removes the menu and the one
					// beneath it; the chain must be at least that deep or these reads throw.
					Screen prev = PreviousScreen;
					Screen pprev = prev.PreviousScreen;
					pprev.IsActive = true;
					pprev.DrawScreen = true;
					ScreenManager.RemoveScreen(this);
					ScreenManager.RemoveScreen(prev);
					break;
				}
				case "Menu": {
					// Same unwinding one level further: three screens are dropped and the fourth
					// link back is shown.
					Screen prev = PreviousScreen;
					Screen pprev = prev.PreviousScreen;
					Screen ppprev = pprev.PreviousScreen;
					ppprev.IsActive = true;
					ppprev.DrawScreen = true;
					ScreenManager.RemoveScreen(this);
					ScreenManager.RemoveScreen(prev);
					ScreenManager.RemoveScreen(pprev);
					break;
				}
			}
		}

		public override void MenuCancel() {
			this.IsActive = false;
			this.DrawScreen = false;
			PreviousScreen.IsActive = true;
			PreviousScreen.DrawScreen = true;
			ScreenManager.RemoveScreen(this);
		}

		public override void Draw(GameTime gameTime) {
			if (!DrawScreen) return;
			
			SpriteBatch sb = ScreenManager.spriteBatch;
			sb.Begin();
			// Alpha 220 keeps the panel slightly see-through over what lies beneath it.
			sb.Draw(PictureManager.GetPicture("MenuBack"), new Vector2(440, 160), Color.FromNonPremultiplied(255,255,255,220));
			sb.End();
			DrawNoClear(gameTime);
		}
	}
}
