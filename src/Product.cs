/*
 * Models a two-sided plate whose punch, laser and paint operations go to whichever side is
 * currently up, while rotation and reset affect both sides. Flip toggles the current side. Read
 * and Write handle the front side before the back. The images are drawn per side, regardless of
 * which side is up.
 */
using Microsoft.Xna.Framework.Graphics;
using System.IO;

namespace AssemblyLine
{
    class Product
    {
        public static bool operator ==(Product P1, Product P2) 
        {
            // Compares both sides but not which side is facing up, so a flipped plate can equal an
            // unflipped target. A null operand equals only another null.
            if (P1 is null || P2 is null)
                return P1 is null && P2 is null;
            return P1.Sides[0] == P2.Sides[0] && P1.Sides[1] == P2.Sides[1];
        }

        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }
        
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        
        public static bool operator !=(Product P1, Product P2)
        {
            return ! ( P1 == P2);
        }

        int CurrentSide = 0;
        /// <summary>
        /// Index 0 is the front and index 1 is the back. CurrentSide selects which of them receives
        /// operations.
        /// </summary>
        ProductSide[] Sides = new ProductSide[2];

        public Product() 
        {
            Sides[0] = new ProductSide();
            Sides[1] = new ProductSide();
        }

        public Product(Product P)
        {
            for (int i = 0; i < 2; ++i)
            {
                this.Sides[i] = new ProductSide(P.Sides[i]);
            }
        }

        public void Read(StreamReader reader)
        {
            this.Sides[0].Read(reader);
            this.Sides[1].Read(reader);
            
            // A loaded product always starts with the front side up.
            CurrentSide = 0;
        }

        public void Write(StreamWriter writer)
        {
            // The order here must match Read, front then back, or the sides would swap when
            // loaded.
            this.Sides[0].Write(writer);
            this.Sides[1].Write(writer);
        }

        public void Flip()
        {
            // The side alternates: for example, 0 becomes 1, and 1 wraps back to 0.
            CurrentSide = ++CurrentSide % 2;
        }

        public void Reset()
        {
            this.Sides[0].Reset();
            this.Sides[1].Reset();
            CurrentSide = 0;
        }

        public void Rotate(int angle)
        {
            this.Sides[0].Rotate(angle);
            // Both sides are turned by the same angle, so the front and back stay aligned with
            // each other.
            this.Sides[1].Rotate(angle);
        }

        // Apply an operation to the product

        public void PunchCircles(int number)
        {
            this.Sides[CurrentSide].PunchCircles(number);
        }

        public void PunchSquares(int number)
        {
            this.Sides[CurrentSide].PunchSquares(number);
        }

        public void PunchTriangles(int number)
        {
            this.Sides[CurrentSide].PunchTriangles(number);
        }

        public void DrawLaser(Machine.LaserType thickness)
        {
            this.Sides[CurrentSide].DrawLaser(thickness);
        }

        public void ApplyPaint(Machine.PaintColor color)
        {
            this.Sides[CurrentSide].ApplyPaint(color);
        }

        public Texture2D GetFrontImage(RenderTarget2D rt)
        {
            // The front image uses side 0 on the "PlateFront" picture, whichever side is currently
            // up.
            return this.Sides[0].GetImage(Managers.PictureManager.GetPicture("PlateFront"), rt);
        }

        public Texture2D GetBackImage(RenderTarget2D rt)
        {
            // The back image uses side 1 on the "PlateBack" picture.
            return this.Sides[1].GetImage(Managers.PictureManager.GetPicture("PlateBack"), rt);
        }
    }
}
