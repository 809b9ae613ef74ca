using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Managers;

namespace AssemblyLine
{
    /// <summary>
    /// One face of the plate, kept as it looks from above on the line now, every turn so far
    /// applied. Angles are in 45 degree steps, clockwise on screen from the direction of travel.
    /// </summary>
    class ProductSide
    {
        enum HoleShape { None, Round, Square, Triangle }

        /// <summary>
        /// Slot 0 is the centre; slot 1 + k sits on the ring at k * 45 degrees, so slots 1 and 5
        /// lie on the travel axis.
        /// </summary>
        HoleShape[] holes = new HoleShape[9];
        /// <summary>
        /// How far each hole has been turned since it was punched, in 45 degree steps (0..7).
        /// </summary>
        int[] holeTurns = new int[9];
        /// <summary>
        /// The laser line's thickness in each of the four directions; a line turned 180 degrees is
        /// the same line.
        /// </summary>
        Machine.LaserType[] lines = new Machine.LaserType[4];
        Machine.PaintColor paint = Machine.PaintColor.None;

        const int RingRadius = 40;
        /// <summary>
        /// A triangle's pictures at 45, 135, 225 and 315 degrees.
        /// </summary>
        static readonly string[] TriangleBetween = { "TriTopRight", "TriBottomRight", "TriBottomLeft", "TriTopLeft" };

        public ProductSide()
        {
        }

        public ProductSide(ProductSide side)
        {
            holes = (HoleShape[])side.holes.Clone();
            holeTurns = (int[])side.holeTurns.Clone();
            lines = (Machine.LaserType[])side.lines.Clone();
            paint = side.paint;
        }

        public void Reset()
        {
            holes = new HoleShape[9];
            holeTurns = new int[9];
            lines = new Machine.LaserType[4];
            paint = Machine.PaintColor.None;
        }

        /// <summary>
        /// 1 hole in the centre, 2 in the ring slots on the travel axis, 3 in those and the
        /// centre. A punch into a filled slot replaces what was there.
        /// </summary>
        void Punch(HoleShape shape, int number)
        {
            int[] slots;
            if (number == 1)
                slots = new int[] { 0 };
            else if (number == 2)
                slots = new int[] { 1, 5 };
            else
                slots = new int[] { 0, 1, 5 };
            foreach (int slot in slots)
            {
                holes[slot] = shape;
                holeTurns[slot] = 0;
            }
        }

        public void PunchCircles(int number)
        {
            Punch(HoleShape.Round, number);
        }

        public void PunchSquares(int number)
        {
            Punch(HoleShape.Square, number);
        }

        public void PunchTriangles(int number)
        {
            Punch(HoleShape.Triangle, number);
        }

        /// <summary>
        /// The laser cuts along the travel axis; a thicker line over a thinner one keeps the
        /// thicker.
        /// </summary>
        public void DrawLaser(Machine.LaserType thickness)
        {
            if (thickness > lines[0])
                lines[0] = thickness;
        }

        /// <summary>
        /// A bare side takes the colour; two different primaries mix; a mixed colour stays.
        /// </summary>
        public void ApplyPaint(Machine.PaintColor color)
        {
            if (paint == Machine.PaintColor.None)
            {
                paint = color;
                return;
            }
            if (paint == color || paint > Machine.PaintColor.Blue || color > Machine.PaintColor.Blue)
                return;
            if (paint != Machine.PaintColor.Blue && color != Machine.PaintColor.Blue)
                paint = Machine.PaintColor.Orange;
            else if (paint != Machine.PaintColor.Yellow && color != Machine.PaintColor.Yellow)
                paint = Machine.PaintColor.Purple;
            else
                paint = Machine.PaintColor.Green;
        }

        /// <summary>
        /// Turns the side by angle degrees (45..315, a multiple of 45).
        /// </summary>
        public void Rotate(int angle)
        {
            int steps = angle / 45;
            HoleShape[] newHoles = new HoleShape[9];
            int[] newTurns = new int[9];
            Machine.LaserType[] newLines = new Machine.LaserType[4];
            for (int slot = 0; slot < 9; slot++)
            {
                int to = slot == 0 ? 0 : 1 + (slot - 1 + steps) % 8;
                newHoles[to] = holes[slot];
                newTurns[to] = (holeTurns[slot] + steps) % 8;
            }
            for (int d = 0; d < 4; d++)
                newLines[(d + steps) % 4] = lines[d];
            holes = newHoles;
            holeTurns = newTurns;
            lines = newLines;
        }

        /// <summary>
        /// The turns that show: a round hole looks the same at any turn, a square the same every
        /// 90 degrees, a triangle differs at every step.
        /// </summary>
        int VisibleTurn(int slot)
        {
            switch (holes[slot])
            {
                case HoleShape.Square:
                    return holeTurns[slot] % 2;
                case HoleShape.Triangle:
                    return holeTurns[slot];
                default:
                    return 0;
            }
        }

        public static bool operator ==(ProductSide S1, ProductSide S2)
        {
            if (S1.paint != S2.paint)
                return false;
            for (int slot = 0; slot < 9; slot++)
                if (S1.holes[slot] != S2.holes[slot] || S1.VisibleTurn(slot) != S2.VisibleTurn(slot))
                    return false;
            for (int d = 0; d < 4; d++)
                if (S1.lines[d] != S2.lines[d])
                    return false;
            return true;
        }

        public static bool operator !=(ProductSide S1, ProductSide S2)
        {
            return !(S1 == S2);
        }

        public override bool Equals(object obj)
        {
            ProductSide side = obj as ProductSide;
            return !ReferenceEquals(side, null) && this == side;
        }

        public override int GetHashCode()
        {
            int hash = (int)paint;
            for (int slot = 0; slot < 9; slot++)
                hash = hash * 31 + (int)holes[slot] * 8 + VisibleTurn(slot);
            for (int d = 0; d < 4; d++)
                hash = hash * 31 + (int)lines[d];
            return hash;
        }

        /// <summary>
        /// Reads what Write writes: "Paint" and a colour, "Hole" with its slot ("Centre" or the
        /// ring angle), shape and turn in degrees, "Line" with its direction in degrees and
        /// thickness, one fact a line, up to "End".
        /// </summary>
        public void Read(StreamReader reader)
        {
            Reset();
            string str = reader.ReadLine();
            while (str != "End")
            {
                switch (str)
                {
                    case "Paint":
                        paint = (Machine.PaintColor)Enum.Parse(typeof(Machine.PaintColor), reader.ReadLine());
                        break;
                    case "Hole":
                        str = reader.ReadLine();
                        int slot = str == "Centre" ? 0 : 1 + int.Parse(str) / 45;
                        holes[slot] = (HoleShape)Enum.Parse(typeof(HoleShape), reader.ReadLine());
                        holeTurns[slot] = int.Parse(reader.ReadLine()) / 45;
                        break;
                    case "Line":
                        int direction = int.Parse(reader.ReadLine()) / 45;
                        lines[direction] = (Machine.LaserType)Enum.Parse(typeof(Machine.LaserType), reader.ReadLine());
                        break;
                    default:
                        throw new InvalidDataException("Unknown product line: " + str);
                }
                str = reader.ReadLine();
            }
        }

        public void Write(StreamWriter writer)
        {
            if (paint != Machine.PaintColor.None)
            {
                writer.WriteLine("Paint");
                writer.WriteLine(paint);
            }
            for (int slot = 0; slot < 9; slot++)
            {
                if (holes[slot] == HoleShape.None)
                    continue;
                writer.WriteLine("Hole");
                writer.WriteLine(slot == 0 ? "Centre" : ((slot - 1) * 45).ToString());
                writer.WriteLine(holes[slot]);
                writer.WriteLine(holeTurns[slot] * 45);
            }
            for (int d = 0; d < 4; d++)
            {
                if (lines[d] == Machine.LaserType.None)
                    continue;
                writer.WriteLine("Line");
                writer.WriteLine(d * 45);
                writer.WriteLine(lines[d]);
            }
            writer.WriteLine("End");
        }

        Color PaintTint()
        {
            switch (paint)
            {
                case Machine.PaintColor.Red:
                    return Color.Red;
                case Machine.PaintColor.Yellow:
                    return Color.Yellow;
                case Machine.PaintColor.Blue:
                    return Color.RoyalBlue;
                case Machine.PaintColor.Orange:
                    return Color.Orange;
                case Machine.PaintColor.Purple:
                    return Color.Purple;
                case Machine.PaintColor.Green:
                    return Color.Green;
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Draws the plate tinted by the paint, its lines and its holes into rt, then puts the back
        /// buffer back. Called before the screen's own SpriteBatch.Begin.
        /// </summary>
        public Texture2D GetImage(Texture2D plate, RenderTarget2D rt)
        {
            GraphicsDevice device = rt.GraphicsDevice;
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            Vector2 centre = new Vector2(rt.Width / 2, rt.Height / 2);
            device.SetRenderTarget(rt);
            device.Clear(Color.Transparent);
            spriteBatch.Begin();
            spriteBatch.Draw(plate, new Rectangle(0, 0, rt.Width, rt.Height), PaintTint());
            for (int d = 0; d < 4; d++)
            {
                if (lines[d] == Machine.LaserType.None)
                    continue;
                Texture2D line = PictureManager.GetPicture(d.ToString() + lines[d]);
                spriteBatch.Draw(line, centre - new Vector2(line.Width / 2, line.Height / 2), Color.White);
            }
            for (int slot = 0; slot < 9; slot++)
            {
                if (holes[slot] == HoleShape.None)
                    continue;
                Vector2 pos = centre;
                if (slot != 0)
                {
                    double angle = (slot - 1) * Math.PI / 4;
                    pos += new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * RingRadius;
                }
                Texture2D pic;
                float rotation = 0;
                int turn = holeTurns[slot];
                switch (holes[slot])
                {
                    case HoleShape.Square:
                        pic = PictureManager.GetPicture(turn % 2 == 0 ? "SquarePunch" : "RotSquarePunch");
                        break;
                    case HoleShape.Triangle:
                        if (turn % 2 == 0)
                        {
                            pic = PictureManager.GetPicture("TrianglePunch");
                            rotation = turn / 2 * MathHelper.PiOver2;
                        }
                        else
                            pic = PictureManager.GetPicture(TriangleBetween[turn / 2]);
                        break;
                    default:
                        pic = PictureManager.GetPicture("CirclePunch");
                        break;
                }
                spriteBatch.Draw(pic, pos, null, Color.White, rotation, new Vector2(pic.Width / 2, pic.Height / 2), 1.0f, SpriteEffects.None, 0);
            }
            spriteBatch.End();
            device.SetRenderTarget(null);
            return rt;
        }
    }
}
