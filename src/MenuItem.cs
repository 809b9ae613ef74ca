/*
 * Represents one menu entry, drawn either as text or, when it has no text, as an image, each with
 * its own position. A selected text entry pulses between two colours. Update moves a percentage
 * from 0 to 100 and back at 100 per second. Draw blends the colours by that percentage using
 * per-channel differences that are recomputed whenever either colour is set. The parent menu
 * supplies the font.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

namespace AssemblyLine
{
    class MenuItem
    {
        string name;
        string text;
        Texture2D image;
        int x, y;
        int imageX, imageY;
        bool selected;
        /// <summary>
        /// Stored and exposed only; nothing in this class reads them.
        /// </summary>
        string left, right, up, down;

        Menu parent;

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }
        public Texture2D Image
        {
            get { return image; }
            set { image = value; }
        }
        public bool Selected
        {
            set { selected = value; }
        }
        public int X
        {
            get
            {
                return x;
            }

            set
            {
                x = value;
            }
        }

        public int Y
        {
            get
            {
                return y;
            }

            set
            {
                y = value;
            }
        }

        public int ImageX
        {
            get
            {
                return imageX;
            }

            set
            {
                imageX = value;
            }
        }

        public int ImageY
        {
            get
            {
                return imageY;
            }

            set
            {
                imageY = value;
            }
        }

        public string Left
        {
            get
            {
                return left;
            }

            set
            {
                left = value;
            }
        }

        public string Right
        {
            get
            {
                return right;
            }

            set
            {
                right = value;
            }
        }

        public string Up
        {
            get
            {
                return up;
            }

            set
            {
                up = value;
            }
        }

        public string Down
        {
            get
            {
                return down;
            }

            set
            {
                down = value;
            }
        }

        Color nonSelect, select1, select2;
        /// <summary>
        /// Signed per-channel difference from select1 to select2, in the range -255 to 255, so a
        /// second colour darker than the first still blends correctly.
        /// </summary>
        int redShift, greenShift, blueShift;
        public Color NonSelect
        {
            set { nonSelect = value; }
        }
        public Color Select1
        {
            set { 
                select1 = value;
                // Both setters recompute all three differences, so they always match the latest
                // pair of colours.
                redShift = select2.R - select1.R;
                greenShift = select2.G - select1.G;
                blueShift = select2.B - select1.B;
            }
        }
        public Color Select2
        {
            set { 
                select2 = value;
                redShift = select2.R - select1.R;
                greenShift = select2.G - select1.G;
                blueShift = select2.B - select1.B;
            }
        }

        public MenuItem(Menu Parent)
        {
            parent = Parent;
            // The field is set directly and then the property, so the differences are computed
            // once from both defaults; black to white gives 255 on each channel.
            select1 = Color.Black;
            Select2 = Color.White;
        }

        int shiftDirection = 0; // = 0 means 1 -> 2, = 1 means 2 -> 1
        /// <summary>
        /// Position between select1 at 0 and select2 at 100; it holds its value while the item is
        /// unselected and resumes from there.
        /// </summary>
        float percent = 0;
        public void Update(GameTime gameTime)
        {
            if (!selected)
                return;
            switch (shiftDirection)
            {
                case 0:
                    // At 100 percent per 1000 ms, each leg of the pulse takes one second and a
                    // full cycle takes two.
                    percent += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 100.0f / 1000.0f;
                    if (percent >= 100)
                    {
                        percent = 100;
                        shiftDirection = 1;
                    }
                    break;
                case 1:
                    percent -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 100.0f / 1000.0f;
                    if (percent <= 0)
                    {
                        percent = 0;
                        shiftDirection = 0;
                    }
                    break;
            }
        }
        public void Draw()
        {
            SpriteBatch spriteBatch = Managers.ScreenManager.spriteBatch;

            Color color = new Color();

            
            // An empty or unset text means the entry is drawn as an image.
            if (!string.IsNullOrEmpty(text))
            {
                if (selected)
                {
                    // Linear blend: for black to white at 50 percent, R is 0 + 255 * 0.5 = 127.5,
                    // which the byte cast truncates to 127.
                    color.R = (byte)(select1.R + redShift * percent / 100.0f);
                    color.G = (byte)(select1.G + greenShift * percent / 100.0f);
                    color.B = (byte)(select1.B + blueShift * percent / 100.0f);
                    // A new Color starts with every channel at zero, so alpha is set explicitly to
                    // keep the text opaque.
                    color.A = 255;
                }
                else
                    color = nonSelect;
                spriteBatch.DrawString(parent.ItemFont, text, new Vector2(x, y), color);
            }
            else
            {
                // An item with neither text nor an image draws nothing.
                if (image != null)
                    spriteBatch.Draw(image, new Vector2(imageX, imageY), Color.White);
            }
        }

    }
}
