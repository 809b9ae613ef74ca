/*
 * Models one station of an assembly line, which moves a product plate along x from 0 while playing
 * a type-specific animation such as drilling, flipping, laser etching, painting or rotating.
 * TakeControl starts a pass. Each Update then advances productPosition on timed ticks and pauses
 * at the type's work positions. Reaching the end (121, or 122 for the steps of 2 on a conveyor)
 * calls CedeControl, which hides the plate and calls assembly.NextMachine. Drawing reads the same
 * runtime fields plus assembly.ProductFrame, which the rotator advances and every machine's plate
 * drawing uses. Configuration comes from Set, Randomize or ReadMachine, HandleProduct applies it
 * to a Product model, and the MachineText label picked by GetMachineIndex is also the unlock key.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Managers;
using System.IO;

namespace AssemblyLine
{
    /// <summary>
    /// Holds both configuration (type plus the setting fields) and per-pass runtime state (state,
    /// productPosition, animation counters); Set copies only the configuration.
    /// </summary>
    class Machine
    {
        /// <summary>
        /// Positiion on of Machine relative to Assembly(0,0)
        /// </summary>
        public Vector2 Position
        {
            get { return position; }
            set { position = value; }
        }

        /// <summary>
        /// Type of Machine
        /// </summary>
        public MachineType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// State of Machine
        /// </summary>
        public MachineState State
        {
            get { return state; }
            set { state = value; }
        }

        /// <summary>
        /// Returns the picture associated with the machine type.
        /// </summary>
        public Texture2D Graphic
        {
            // Each of the six MachineType values maps to its own picture; a value outside them
            // falls back to the conveyor belt picture.
            get 
            {
                switch (type)
                {
                    case MachineType.Conveyor:
                        return PictureManager.GetPicture("ConveyorBelt");
                        
                    case MachineType.Drill:
                        return PictureManager.GetPicture("Drill");
                        
                    case MachineType.Flipper:
                        return PictureManager.GetPicture("Flipper");
                        
                    case MachineType.Laser:
                        return PictureManager.GetPicture("Laser");
                        
                    case MachineType.Painter:
                        return PictureManager.GetPicture("Painter");
                        
                    case MachineType.Rotator:
                        return PictureManager.GetPicture("Rotator");
                    default:
                        break;
                }
                return PictureManager.GetPicture("ConveyorBelt");
            }
        }
                

        /// <summary>
        /// Owning assembly: supplies the label font and ProductFrame, and is told to move on
        /// through NextMachine when this machine finishes.
        /// </summary>
        private Assembly assembly;
        
        // positions
        private Vector2 DrillBeltPos =  new Vector2(23, 14);
        /// <summary>
        /// Offsets in pixels from the machine's Position; this one places the drill bit frame.
        /// </summary>
        private Vector2 DrillBitPos = new Vector2(68, 80);
        /// <summary>
        /// Where the spray frame is drawn while painting.
        /// </summary>
        private Vector2 SprayPaintPos = new Vector2(55, 75);
        /// <summary>
        /// Conveyor tiles start here, five tiles of 24 pixels each.
        /// </summary>
        private Vector2 ConveyorPos = new Vector2(0, 96);
        /// <summary>
        /// LaserStartPos plus 44 on each axis equals LaserEndPos, and 44 is the beam length at
        /// which UpdateLaser stops extending.
        /// </summary>
        private Vector2 LaserStartPos = new Vector2(33, 44);
        private Vector2 LaserEndPos = new Vector2(77, 88);
        /// <summary>
        /// Grabber rises from y 93 to 65 and returns to 93; TakeControl resets it to this start.
        /// </summary>
        private Vector2 GrabberPos = new Vector2(60, 93);
        /// <summary>
        /// Vertical offset of the plate while it travels on any machine type.
        /// </summary>
        int productY = 89;
        
        /// <summary>
        /// Milliseconds per tick: a tick fires once cumElapsed exceeds this (or reaches it, for the
        /// rotator). The conveyor ticks at an eighth of it, and the laser runs at a quarter while
        /// working.
        /// </summary>
        int timePerFrame = 40;

        /// <summary>
        /// Indexed by GetMachineIndex: 0 conveyor, 1-9 drill (three shapes times 1-3 holes), 10-16
        /// rotations, 17-19 paints, 20-22 lasers, 23 flipper. IsLocked uses the same strings as
        /// unlock keys, so reordering changes both the label and the lock check.
        /// </summary>
        string[] MachineText = { "Conveyor", "1 Square", "2 Square", "3 Square", "1 Round", "2 Round", "3 Round", "1 Triangle", "2 Triangle", "3 Triangle", "Rotate 45", "Rotate 90", "Rotate 135", "Rotate 180", "Rotate 225", "Rotate 270", "Rotate 315",
        "Red", "Yellow", "Blue", "Thin", "Medium", "Thick", "Flipper"};

        Vector2 position = new Vector2(0, 0);

        /// <summary>
        /// Default settings until Set, Randomize or ReadMachine change them.
        /// </summary>
        PaintColor color = PaintColor.Red;
        DrillType drilltype = DrillType.Round;
        LaserType lasertype = LaserType.Thin;
        RotatorAngle rotateangle = RotatorAngle.Rotate180;
        /// <summary>
        /// Expected range 1-3: GetMachineIndex and UpdateDrill's stop positions both assume it.
        /// </summary>
        int numDrillHoles = 1;

        Vector2 tmpProdPos = new Vector2(42, 89);

        /// <summary>
        /// Type of Paint Applied
        /// </summary>
        public PaintColor ColorPaint
        {
            get { return color; }
            set { color = value; }
        }

        /// <summary>
        /// Type of Drill Applied
        /// </summary>
        public DrillType TypeDrill
        {
            get { return drilltype; }
            set { drilltype = value; }
        }

        /// <summary>
        /// Type of Laser Applied
        /// </summary>
        public LaserType TypeLaser
        {
            get { return lasertype; }
            set { lasertype = value; }
        }

        /// <summary>
        /// Rotational angle applied
        /// </summary>
        public RotatorAngle RotateAngle
        {
            get { return rotateangle; }
            set { rotateangle = value; }
        }

        /// <summary>
        /// Number of Drill holes applied (1-3)
        /// </summary>
        public int NumDrillHoles
        {
            get { return numDrillHoles; }
            set { numDrillHoles = value; }
        }

        MachineType type;
        MachineState state;
        /// <summary>
        /// Sub-phase within Working for the drill, flipper and laser; the painter and rotator do
        /// not read it.
        /// </summary>
        InternalMachineState internalState;

        /// <summary>
        /// Plate x offset in pixels, set to 0 by TakeControl; the per-type updates hand off once it
        /// reaches 121.
        /// </summary>
        int productPosition;

        /// <summary>
        /// Controls whether the plate is drawn; true only between TakeControl and CedeControl.
        /// </summary>
        bool hasProduct;
        /// <summary>
        /// Holds timePerFrame while the laser runs at a quarter period, restored in
        /// LaserPowerReducing.
        /// </summary>
        int oldTimePerFrame = 0;

        public Machine(Assembly partof)
        {
            assembly = partof;
        }

        /// <summary>
        /// Copies type and every setting field from M, but not position, assembly or animation
        /// state, and forces Idle regardless of M's state.
        /// </summary>
        public void Set(Machine M)
        {
            type = M.type;
            state = MachineState.Idle;
            color = M.color;
            drilltype = M.drilltype;
            lasertype = M.lasertype;
            rotateangle = M.rotateangle;
            numDrillHoles = M.numDrillHoles;
        }

        /// <summary>
        /// Starts a pass: the plate appears at x 0 and the type's Moving branch runs on the next
        /// Update. GrabberPos is reset so a flipper starts with its grabber lowered. Only the
        /// conveyor starts its sound here; the other types start theirs at their work position.
        /// </summary>
        public void TakeControl()
        {
            hasProduct = true;
            productPosition = 0;
            state = MachineState.Moving;
            GrabberPos = new Vector2(60, 93);

            if (type == MachineType.Conveyor)
            {
                SoundManager.PlaySound("Belt");
            }
        }

        /// <summary>
        /// Ends the pass and passes control on through the assembly. cumElapsed and productPosition
        /// are left as they are; TakeControl resets productPosition on the next pass.
        /// </summary>
        public void CedeControl()
        {
            hasProduct = false;
            state = MachineState.Idle;
            assembly.NextMachine();
            AnimFrame = 0;
            AnimFrame2 = 0;
        }

        /// <summary>
        /// AnimFrame loops short animations (belt 0-3, drill bit 0-7, spray 0-3); AnimFrame2 is the
        /// drill bit extension, 0 to 13, used as the bit's frame.
        /// </summary>
        int AnimFrame, AnimFrame2;

        /// <summary>
        /// Milliseconds since the last tick, shared by all states and zeroed on each tick; the
        /// drill and rotator read a 0 as "a tick just fired".
        /// </summary>
        int cumElapsed;
        
        /// <summary>
        /// Called each frame; every type acts only when Moving or Working, so an Idle machine stays
        /// still until TakeControl.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            switch (type)
            {
                case MachineType.Conveyor:
                    UpdateConveyor(gameTime);
                    break;
                case MachineType.Drill:
                    UpdateDrill(gameTime);
                    break;
                case MachineType.Flipper:
                    UpdateFlipper(gameTime);
                    break;
                case MachineType.Laser:
                    UpdateLaser(gameTime);
                    break;
                case MachineType.Painter:
                    UpdatePainter(gameTime);
                    break;
                case MachineType.Rotator:
                    UpdateRotator(gameTime);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Draws the type's body and plate, then the label below the machine.
        /// </summary>
        public void Draw(Vector2 AssemblyPosition)
        {
            
            switch (type)
            {
                case MachineType.Conveyor:
                    DrawConveyor(AssemblyPosition);
                    break;
                case MachineType.Drill:
                    DrawDrill(AssemblyPosition);
                    break;
                case MachineType.Flipper:
                    DrawFlipper(AssemblyPosition);
                    break;
                case MachineType.Laser:
                    DrawLaser(AssemblyPosition);
                    break;
                case MachineType.Painter:
                    DrawPainter(AssemblyPosition);
                    break;
                case MachineType.Rotator:
                    DrawRotator(AssemblyPosition);
                    break;
                default:
                    break;
            }

            // Label anchor: x 60 is where the text is centred, y 120 puts it under the body.
            Vector2 pos = new Vector2(60, 120);

            int ind = this.GetMachineIndex();

            // Moves left by half the text width, e.g. a label 40 pixels wide starts at x 40.
            pos.X -= assembly.Font.MeasureString(MachineText[ind]).X / 2;
            // Truncates to a whole pixel.
            pos.X = (int)pos.X;

            ScreenManager.spriteBatch.DrawString(assembly.Font, MachineText[ind], pos + position + AssemblyPosition, 
                Color.Black);
        }

        /// <summary>
        /// Draws only the lock picture, at the machine's top-left.
        /// </summary>
        public void DrawLock(Vector2 AssemblyPosition)
        {
            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Lock"), AssemblyPosition + position, Color.White);
        }

        /// <summary>
        /// Applies this machine's configured change to the product model; a conveyor leaves it
        /// unchanged. The Update animations only move the plate sprite.
        /// </summary>
        public void HandleProduct(Product P)
        {
            switch (Type)
            {
                case MachineType.Drill:
                    switch (TypeDrill)
                    {
                        case DrillType.Round:
                            P.PunchCircles(numDrillHoles);
                            break;
                        case DrillType.Square:
                            P.PunchSquares(numDrillHoles);
                            break;
                        case DrillType.Triangle:
                            P.PunchTriangles(numDrillHoles);
                            break;
                        default:
                            break;
                    }
                    break;
                case MachineType.Flipper:
                    P.Flip();
                    break;
                case MachineType.Laser:
                    P.DrawLaser(TypeLaser);
                    break;
                case MachineType.Painter:
                    P.ApplyPaint(ColorPaint);
                    break;
                case MachineType.Rotator:
                    // Ordinal to degrees: Rotate45 (0) gives 45, and Rotate180 (3) gives (3 + 1) *
                    // 45 = 180.
                    P.Rotate(((int)RotateAngle + 1) * 45);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Grabber angle in degrees, 0 to 180 in steps of 5, converted to radians when drawn.
        /// </summary>
        float GrabberRot;

        /// <summary>
        /// Ticks once more than 5 ms (40 / 8) have passed, the fastest of all types; each tick
        /// advances the belt frame and moves the plate 2 pixels.
        /// </summary>
        void UpdateConveyor(GameTime gameTime)
        {
            switch (state)
            {
                case MachineState.Moving:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed > timePerFrame / 8)
                    {
                        cumElapsed = 0;
                        AnimFrame++;
                        productPosition += 2;
                        
                        AnimFrame %= 4;
                    }
                    // productPosition stays even (0, 2, 4 ...), so it lands on 118 exactly; the
                    // check repeats each update until the next tick, so StopSound can run more
                    // than once.
                    if (productPosition == 118)
                    {
                        SoundManager.StopSound("Belt");
                    }
                    // Uses >= because the even sequence skips 121; handoff happens at 122.
                    if (productPosition >= 121)
                    {
                        CedeControl();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Moves the plate one pixel per tick and stops it at hole positions while the bit goes
        /// down and back up; the plate does not move during drilling.
        /// </summary>
        void UpdateDrill(GameTime gameTime)
        {
            switch (state)
            {
                case MachineState.Working:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed > timePerFrame)
                    {
                        AnimFrame++; //Bit Rotation
                        cumElapsed = 0;
                        AnimFrame %= 8;
                    }

                    switch (internalState)
                    {
                        case InternalMachineState.DrillExtending:
                            // cumElapsed is 0 in the update where the tick above fired, so the bit
                            // moves one frame per tick and needs 13 ticks for full extension.
                            if (cumElapsed == 0)
                            {
                                AnimFrame2++;
                            }

                            if (AnimFrame2 == 13)
                            {
                                internalState = InternalMachineState.DrillRetracting;
                            }
                            
                            break;
                        // Only reached when Working while internalState is still DrillMoving; it
                        // simply returns to Moving.
                        case InternalMachineState.DrillMoving:
                            state = MachineState.Moving;
                            break;
                        case InternalMachineState.DrillRetracting:
                            if (cumElapsed == 0)
                            {
                                AnimFrame2--;
                            }

                            // Fully retracted: back to Moving, with internalState left as
                            // DrillMoving until the next hole sets DrillExtending.
                            if (AnimFrame2 == 0)
                            {
                                internalState = InternalMachineState.DrillMoving;
                                state = MachineState.Moving;
                                SoundManager.StopSound("Drill");
                            }
                            break;
                        default:
                            break;
                    }

                    break;
                case MachineState.Moving:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed > timePerFrame)
                    {
                        productPosition++;
                        cumElapsed = 0;
                    }

                    // The position checks below run only in the update where a tick just moved the
                    // plate.
                    if (cumElapsed != 0)
                        break;

                    if (productPosition == 121)
                        CedeControl();
                    // Hole stops: one hole drills at 43, two holes at 25 and 57, three holes at
                    // 25, 43 and 57. Any other count drills only at 43.
                    if (productPosition == 25 || productPosition == 57)
                    {
                        switch (numDrillHoles)
                        {
                            case 2:
                                state = MachineState.Working;
                                internalState = InternalMachineState.DrillExtending;
                                SoundManager.PlaySound("Drill");
                                break;
                            case 3:
                                state = MachineState.Working;
                                internalState = InternalMachineState.DrillExtending;
                                SoundManager.PlaySound("Drill");
                                break;
                            default:
                                break;
                        }
                    }

                    if (productPosition == 43 && numDrillHoles != 2)
                    {
                        state = MachineState.Working;
                        internalState = InternalMachineState.DrillExtending;
                        SoundManager.PlaySound("Drill");
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The plate moves to x 33; the grabber then lifts it, turns it 180 degrees and lowers it,
        /// and the plate continues to 121.
        /// </summary>
        void UpdateFlipper(GameTime gameTime)
        {
            switch (state)
            {
                case MachineState.Moving:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed > timePerFrame)
                    {
                        cumElapsed = 0;
                        productPosition++;

                        if (productPosition == 121)
                        {
                            CedeControl();
                            break;
                        }

                        if (productPosition == 33)
                        {
                            state = MachineState.Working;
                            internalState = InternalMachineState.GrabberExtending;
                            tmpProdPos = new Vector2(40, 89);
                            SoundManager.PlaySound("Flipper");
                        }
                    }
                    break;
                case MachineState.Working:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed > timePerFrame)
                    {
                        cumElapsed = 0;

                        switch (internalState)
                        {
                            // Rising from y 93 to 65 takes 28 ticks; rotation then takes 36 ticks
                            // of 5 degrees, and lowering another 28.
                            case InternalMachineState.GrabberExtending:
                                GrabberPos.Y--;
                                tmpProdPos.Y--;
                                if (GrabberPos.Y == 65)
                                    internalState = InternalMachineState.GrabberRotating;
                                break;
                            case InternalMachineState.GrabberRetracting:
                                GrabberPos.Y++;
                                tmpProdPos.Y++;
                                if (GrabberPos.Y == 93)
                                {
                                    state = MachineState.Moving;
                                    SoundManager.StopSound("Flipper");
                                }
                                // Zeroed on every lowering tick, so the grabber is drawn unrotated
                                // while it comes down.
                                GrabberRot = 0;
                                break;
                            case InternalMachineState.GrabberRotating:
                                GrabberRot += 5;
                                if (GrabberRot == 180)
                                    internalState = InternalMachineState.GrabberRetracting;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The plate moves to x 23, then the beam extends, the plate is etched up to x 76, the beam
        /// retracts, and the plate continues to 121 at the normal speed.
        /// </summary>
        void UpdateLaser(GameTime gameTime)
        {
            switch (state)
            {
                case MachineState.Moving:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed > timePerFrame)
                    {
                        cumElapsed = 0;
                        productPosition++;
                        if (productPosition == 23)
                        {
                            state = MachineState.Working;
                            internalState = InternalMachineState.LaserPowerBuilding;
                            SoundManager.PlaySound("Laser");
                        }
                        if (productPosition == 121)
                        {
                            CedeControl();
                            break;
                        }
                    }
                    break;
                case MachineState.Working:
                    // None is left behind by a finished sequence; it is promoted so the sequence
                    // starts again.
                    if (internalState == InternalMachineState.None)
                        internalState = InternalMachineState.LaserPowerBuilding;

                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    
                    switch (internalState)
                    {
                        // Finishes in one update: saves the period and divides it by 4 (40 to 10
                        // ms), so extending, etching and retracting run four times faster.
                        case InternalMachineState.LaserPowerBuilding:
                            internalState = InternalMachineState.LaserExtending;
                            oldTimePerFrame = timePerFrame;
                            timePerFrame /= 4;
                            break;
                        case InternalMachineState.LaserExtending:
                            if (cumElapsed > timePerFrame)
                            {
                                cumElapsed = 0;
                                // The beam grows 1 pixel per tick up to 44.
                                if (laserlength < 44)
                                    laserlength++;
                                else
                                    internalState = InternalMachineState.LaserEtching;
                            }
                            break;
                        case InternalMachineState.LaserEtching:
                            if (cumElapsed > timePerFrame)
                            {
                                cumElapsed = 0;
                                // Etching moves the plate from 23 to 76, 53 ticks at the faster
                                // rate.
                                productPosition++;
                                if (productPosition == 76)
                                    internalState = InternalMachineState.LaserRetracting;
                            }
                            break;
                        case InternalMachineState.LaserRetracting:
                            if (cumElapsed > timePerFrame)
                            {
                                // Shrinks the beam to 0 before the power stage.
                                if (laserlength > 0)
                                    laserlength--;
                                else
                                    internalState = InternalMachineState.LaserPowerReducing;
                            }
                            break;
                        case InternalMachineState.LaserPowerReducing:
                            // Restores the saved period before returning to Moving.
                            timePerFrame = oldTimePerFrame;
                            internalState = InternalMachineState.None;
                            state = MachineState.Moving;
                            SoundManager.StopSound("Laser");
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Unlike the drill and flipper, the plate keeps moving while painting: Working runs from x
        /// 20 to 55 and advances the spray frame once per pixel.
        /// </summary>
        void UpdatePainter(GameTime gameTime)
        {
            switch (state)
            {
                case MachineState.Moving:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed > timePerFrame)
                    {
                        cumElapsed = 0;
                        productPosition++;
                        if (productPosition == 121)
                        {
                            CedeControl();
                            break;
                        }
                        if (productPosition == 20)
                        {
                            state = MachineState.Working;
                            SoundManager.PlaySound("Spray");
                        }
                    }
                    break;
                case MachineState.Working:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed > timePerFrame)
                    {
                        cumElapsed = 0;
                        productPosition++;
                        AnimFrame++;
                        if (productPosition == 55)
                        {
                            state = MachineState.Moving;
                            SoundManager.StopSound("Spray");
                        }
                    }
                    // Wrapped every update, so the spray frame stays within 0-3.
                    AnimFrame %= 4;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ticks use &gt;= here, not &gt; as in the other types. At x 33 the plate stops while the
        /// product frame turns, then it goes on to 121.
        /// </summary>
        void UpdateRotator(GameTime gameTime)
        {
            switch (state)
            {
                case MachineState.Moving:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed >= timePerFrame)
                    {
                        productPosition++;
                        cumElapsed = 0;
                    }

                    if (cumElapsed != 0)
                        break;

                    if (productPosition == 121)
                    {
                        CedeControl();
                        break;
                    }
                    if (productPosition == 33)
                    {
                        state = MachineState.Working;
                        rotatedangle = 0;
                        SoundManager.PlaySound("Rotator");
                    }
                    break;
                case MachineState.Working:
                    cumElapsed += gameTime.ElapsedGameTime.Milliseconds;
                    if (cumElapsed >= timePerFrame)
                    {
                        cumElapsed = 0;
                        // 11.25 is a quarter of 45, so each 45 degrees takes four ticks and four
                        // ProductFrame steps; ProductFrame wraps within 0-7.
                        rotatedangle += 11.25f;
                        assembly.ProductFrame += 1;
                        assembly.ProductFrame %= 8;
                        // Stops when the whole 45-degree steps reach the setting: Rotate90 (1)
                        // needs floor(angle / 45) == 2, reached at 90 degrees after 8 ticks.
                        if ((int)Math.Floor(rotatedangle / 45) == (int)RotateAngle + 1)
                        {
                            state = MachineState.Moving;
                            
                            SoundManager.StopSound("Rotator");
                        }
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Beam length in pixels, 0 to 44, used as both the width and the height of the beam's
        /// source rectangle.
        /// </summary>
        int laserlength = 0;
        /// <summary>
        /// Degrees turned during the current rotator stop, reset to 0 at x 33.
        /// </summary>
        float rotatedangle = 0;

        void DrawConveyor(Vector2 Offset)
        {
            // Frame column: AnimFrame 0-3 gives x 0, 24, 48 or 72.
            int f = 24 * AnimFrame;
            // The first tile comes from row 48, the fifth (at x 96) from row 24, and the three
            // between from row 0.
            ScreenManager.spriteBatch.Draw(Graphic,
                Offset + position + ConveyorPos,
                new Rectangle(f, 48, 24, 24), Color.White);
            ScreenManager.spriteBatch.Draw(Graphic, Offset + position + ConveyorPos + new Vector2(4 * 24, 0), 
                new Rectangle(f, 24, 24, 24), Color.White);
            for (int v = 1; v < 4; v++)
            {
                ScreenManager.spriteBatch.Draw(Graphic, Offset + position + ConveyorPos + new Vector2(24 * v, 0),
                    new Rectangle(f, 0, 24, 24), Color.White);
            }

            // The plate sheet has rows 7 pixels tall and ProductFrame picks the row, e.g. frame 3
            // reads from y 21.
            if(hasProduct)
                ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Plate"), 
                    position + Offset + new Vector2(productPosition, productY), 
                    new Rectangle(0, assembly.ProductFrame * 7, 57, 7), Color.White);
        }

        void DrawDrill(Vector2 Offset)
        {
            ScreenManager.spriteBatch.Draw(Graphic,
                Offset + position, Color.White);
            // Bit frame x is 7 * AnimFrame2, so full extension (13) reads from x 91.
            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("DrillBitAnim"), 
                position + Offset + DrillBitPos, new Rectangle(7*(AnimFrame2), 0, 7, 11), Color.White);

            if (hasProduct)
                ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Plate"),
                    position + Offset + new Vector2(productPosition, productY),
                    new Rectangle(0, assembly.ProductFrame * 7, 57, 7), Color.White);
        }

        /// <summary>
        /// The grabber is drawn before the body, so the body covers it. While not Moving, the plate
        /// is drawn in the grabber's rectangle with the grabber's rotation, so it turns with the
        /// grabber.
        /// </summary>
        void DrawFlipper(Vector2 Offset)
        {
            // Grabber rectangle on screen: GrabberPos plus the assembly offset and the machine
            // position.
            Rectangle rect = new Rectangle((int)GrabberPos.X, (int)GrabberPos.Y, 14, 13);
            rect.X += (int)(Offset.X + position.X);
            rect.Y += (int)(Offset.Y + position.Y);

            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Grabber"),
                rect, null, Color.White, GrabberRot * (float)Math.PI / 180, 
                new Vector2(7, 7), SpriteEffects.None, 0);

            ScreenManager.spriteBatch.Draw(Graphic,
                Offset + position, Color.White);

            if (hasProduct)
            {
                if (state == MachineState.Moving)
                {
                    ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Plate"),
                    position + Offset + new Vector2(productPosition, productY),
                    new Rectangle(0, assembly.ProductFrame * 7, 57, 7), Color.White);
                }
                else
                {
                    // Keeps the grabber rectangle's position; origin (28, 4) turns the 57 by 7
                    // plate about its middle.
                    rect.Width = 56;
                    rect.Height = 7;
                    ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Plate"),
                    rect, new Rectangle(0, assembly.ProductFrame * 7, 57, 7), Color.White, GrabberRot * (float)Math.PI / 180,
                    new Vector2(28, 4), SpriteEffects.None, 0);
                }
            }
        }

        void DrawLaser(Vector2 Offset)
        {
            // The beam texture is revealed as a square of laserlength from its top-left, so it
            // grows diagonally from LaserStartPos.
            Rectangle rect = new Rectangle(0, 0, laserlength, laserlength);

            ScreenManager.spriteBatch.Draw(Graphic,
                Offset + position, Color.White);

            ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("LaserBeam"),
                Offset + position + LaserStartPos, rect, Color.White);

            if (hasProduct)
                ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Plate"),
                    position + Offset + new Vector2(productPosition, productY),
                    new Rectangle(0, assembly.ProductFrame * 7, 57, 7), Color.White);
        }

        void DrawPainter(Vector2 Offset)
        {
            // Colour row in the spray sheet: Red (1) is y 0, Yellow y 13, Blue y 26.
            int y = ((int)color - 1) * 13;

            ScreenManager.spriteBatch.Draw(Graphic,
                Offset + position, Color.White);

            // The spray is drawn only while painting.
            if (state == MachineState.Working)
                ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("SprayPaintAnim"),
                   Offset + position + SprayPaintPos, new Rectangle(18 * AnimFrame, y, 18, 13), Color.White);
            
            if (hasProduct)
                ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Plate"),
                    position + Offset + new Vector2(productPosition, productY),
                    new Rectangle(0, assembly.ProductFrame * 7, 57, 7), Color.White);
        }

        void DrawRotator(Vector2 Offset)
        {
            ScreenManager.spriteBatch.Draw(Graphic, Offset + position, Color.White);

            if (hasProduct)
                ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("Plate"),
                    position + Offset + new Vector2(productPosition, productY),
                    new Rectangle(0, assembly.ProductFrame * 7, 57, 7), Color.White);
        }

        /// <summary>
        /// Randomizes Machine
        /// </summary>
        public void Randomize()
        {
            // Uses the game's shared Random instance.
            Random random = ((AssemblyLineGame)ScreenManager.game).random;

            int count = 0;

            do
            {
                // Next(0, 6) covers all six MachineType values. Only the chosen type's settings
                // are rolled again; the others keep their previous values.
                type = (MachineType)(random.Next(0, 6));

                switch (type)
                {
                    case MachineType.Drill:
                        // Upper bounds are exclusive: holes 1-3, shape 0-2.
                        numDrillHoles = random.Next(1, 4);
                        TypeDrill = (DrillType)(random.Next(0, 3));
                        break;
                    case MachineType.Laser:
                        // Starting at 1 skips LaserType.None; likewise paint 1-3 is Red to Blue,
                        // and rotation 0-6 covers all seven angles.
                        TypeLaser = (LaserType)(random.Next(1, 4));
                        break;
                    case MachineType.Painter:
                        ColorPaint = (PaintColor)(random.Next(1, 4));
                        break;
                    case MachineType.Rotator:
                        RotateAngle = (RotatorAngle)(random.Next(0, 7));
                        break;
                    default:
                        break;
                }

                count++;
                // After 100 locked picks, settles on Conveyor and leaves the loop without checking
                // its lock.
                if (count == 100) //We'll err on the side of caution here
                {
                    type = MachineType.Conveyor;
                    break;
                }

            }
            while (IsLocked());
        }

        /// <summary>
        /// Read Machine data from an open file.
        /// </summary>
        /// <param name="reader">StreamReader for reading</param>
        public void ReadMachine(StreamReader reader)
        {
            // Reads the type name, then only the lines that type needs: one for Laser, Painter and
            // Rotator, two for Drill, none for Flipper and Conveyor. An unknown name reads nothing
            // more and leaves type unchanged.
            string str = reader.ReadLine();

            switch (str)
            {
                case "Laser":
                    this.type = MachineType.Laser;
                    str = reader.ReadLine();
                    {
                        // Unknown laser names fall back to Thin, drill shapes to Square and paints
                        // to Red.
                        this.lasertype = LaserType.Thin;

                        switch (str)
                        {
                            case "Thin":
                                this.lasertype = LaserType.Thin;
                                break;
                            case "Medium":
                                this.lasertype = LaserType.Medium;
                                break;
                            case "Thick":
                                this.lasertype = LaserType.Thick;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case "Drill":
                    this.type = MachineType.Drill;
                    str = reader.ReadLine();
                    {
                        this.drilltype = DrillType.Square;
                        switch (str)
                        {
                            case "Round":
                                this.drilltype = DrillType.Round;
                                break;
                            case "Square":
                                this.drilltype = DrillType.Square;
                                break;
                            case "Triangle":
                                this.drilltype = DrillType.Triangle;
                                break;
                            default:
                                break;
                        }
                    }
                    // int.Parse throws on a line that is not a number.
                    this.numDrillHoles = int.Parse(reader.ReadLine());
                    break;
                case "Rotator":
                    this.type = MachineType.Rotator;
                    // The rotator's line holds degrees.
                    int angle = int.Parse(reader.ReadLine());
                    // Degrees to ordinal: 90 gives 2, minus 1 is Rotate90; 45 gives 0, Rotate45. 0
                    // stays 0, also Rotate45, and % 7 wraps 360 (8, then 7) to Rotate45.
                    angle = (int)Math.Floor((double)angle / 45);
                    if (angle != 0)
                        angle--;

                    this.rotateangle = (RotatorAngle)(angle % 7);

                    break;
                case "Painter":
                    this.type = MachineType.Painter;
                    str = reader.ReadLine();
                    {
                        this.color = PaintColor.Red;

                        switch (str)
                        {
                            case "Red":
                                this.color = PaintColor.Red;
                                break;
                            case "Yellow":
                                this.color = PaintColor.Yellow;
                                break;
                            case "Blue":
                                this.color = PaintColor.Blue;
                                break;
                            default:
                                break;
                        }
                    }
                    break;
                case "Flipper":
                    this.type = MachineType.Flipper;
                    break;
                case "Conveyor":
                    this.type = MachineType.Conveyor;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Check to see if locked
        /// </summary>
        /// <returns>Lock state</returns>
        public bool IsLocked()
        {
            // The label string is the unlock key, so the same type with different settings is
            // locked or unlocked separately.
            return !Player.IsUnlocked(MachineText[GetMachineIndex()]);
        }

        /// <summary>
        /// Gets the index of this machine and the MachineText array
        /// </summary>
        /// <returns>Int with machie text index</returns>
        private int GetMachineIndex()
        {
            // Drill index = shape * 3 + holes, so Round (1) with 2 holes gives 5, "2 Round".
            // Painter adds 16 (Red 1 is 17), laser adds 19 (Thin 1 is 20), rotator adds 10
            // (Rotate45 0 is 10).
            int index = 0;

            switch (type)
            {
                case MachineType.Conveyor:
                    index = 0;
                    break;
                case MachineType.Flipper:
                    index = 23;
                    break;
                case MachineType.Painter:
                    index = 16 + (int)this.color;
                    break;
                case MachineType.Laser:
                    index = 19 + (int)this.lasertype;
                    break;
                case MachineType.Rotator:
                    index = 10 + (int)this.rotateangle;
                    break;
                case MachineType.Drill:
                    index = (int)this.drilltype * 3 + this.numDrillHoles;
                    break;
                default:
                    break;
            }

            return index;
        }

        /// <summary>
        /// Enumeration of different Drill types
        /// </summary>
        public enum DrillType { Square, Round, Triangle }
        /// <summary>
        /// Sub-phases of Working: the laser goes through its group in declaration order, the drill
        /// through Extending, Retracting and Moving, and the grabber through Extending, Rotating
        /// and Retracting.
        /// </summary>
        enum InternalMachineState { None, LaserPowerBuilding, LaserExtending, LaserEtching, LaserRetracting, LaserPowerReducing, 
            RotatorResting, RotatorExtending, RotatorRotating, RotatorRetracting,
            DrillMoving, DrillExtending, DrillRetracting, GrabberExtending, GrabberRotating, GrabberRetracting }

        /// <summary>
        /// Enumeration of different laser types
        /// </summary>
        public enum LaserType { None, Thin, Medium, Thick }

        /// <summary>
        /// Enumeration of different type of machine.
        /// </summary>
        public enum MachineType { Conveyor, Drill, Rotator, Painter, Laser, Flipper }

        /// <summary>
        /// Enumeration different states of machine.
        /// </summary>
        public enum MachineState { Idle, Moving, Working}

        /// <summary>
        /// Enumeration of diffrent paint types.
        /// </summary>
        public enum PaintColor
        {
            /// <summary>
            /// Ordinals matter: Red to Blue must stay 1-3 for GetMachineIndex, DrawPainter's row
            /// and Randomize.
            /// </summary>
            None,
            Red,
            Yellow,
            Blue,
            Orange,
            Purple,
            Green
        }

        /// <summary>
        /// Enumeration of different angles a rotator can rotate by. 
        /// </summary>
        public enum RotatorAngle
        {
            /// <summary>
            /// Ordinal plus one, times 45, is the turn in degrees, as used by HandleProduct,
            /// UpdateRotator and ReadMachine.
            /// </summary>
            Rotate45,
            Rotate90,
            Rotate135,
            Rotate180,
            Rotate225,
            Rotate270,
            Rotate315
        }
    }
}
