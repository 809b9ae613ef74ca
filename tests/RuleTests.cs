/*
 * Tests the rules behind the game's jobs. ProductSide and Product are exercised directly through
 * their line-based text form: Text turns a side into that text and Reader feeds text back to Read,
 * so each expectation is written as that text. Rotation-aware equality, machine settings, paint
 * mixing and GameData progress are checked the same way, with no game running. Tests wrapped in
 * Run execute on Play's game thread after a fresh restart, and they drive the real screens with
 * pad presses.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using static AssemblyLine.Tests.Play;

namespace AssemblyLine.Tests
{
    /// <summary>
    /// The rules that the jobs rest on.
    /// </summary>
    public class RuleTests
    {
        /// <summary>
        /// Writes the side into memory and returns it as text. The Flush pushes buffered text into
        /// the stream before it is read. Removing carriage returns lets the expected strings use
        /// "\n" whatever Environment.NewLine is.
        /// </summary>
        static string Text(ProductSide side)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                StreamWriter writer = new StreamWriter(stream);
                side.Write(writer);
                writer.Flush();
                return Encoding.UTF8.GetString(stream.ToArray()).Replace("\r", "");
            }
        }

        static StreamReader Reader(string text)
        {
            return new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(text)));
        }

        /// <summary>
        /// One circle goes at the centre, two squares at angles 0 and 180, and three triangles at
        /// all three places. Punching triangles right after the squares, with no Reset, leaves only
        /// the triangle holes.
        /// </summary>
        [Fact]
        public void DrillPunchesTheCentreTheTravelAxisOrBoth()
        {
            ProductSide side = new ProductSide();
            side.PunchCircles(1);
            Assert.Equal("Hole\nCentre\nRound\n0\nEnd\n", Text(side));
            side.Reset();
            side.PunchSquares(2);
            Assert.Equal("Hole\n0\nSquare\n0\nHole\n180\nSquare\n0\nEnd\n", Text(side));
            side.PunchTriangles(3);
            Assert.Equal("Hole\nCentre\nTriangle\n0\nHole\n0\nTriangle\n0\nHole\n180\nTriangle\n0\nEnd\n", Text(side));
        }

        [Fact]
        public void RotationTurnsTheRingTheHolesAndTheLines()
        {
            ProductSide side = new ProductSide();
            side.PunchTriangles(3);
            side.DrawLaser(Machine.LaserType.Medium);
            side.Rotate(135);
            // Every angle moves by 135: the centre hole's shape, the holes at 0 and 180 (now 135
            // and 315), and the line.
            Assert.Equal("Hole\nCentre\nTriangle\n135\nHole\n135\nTriangle\n135\nHole\n315\nTriangle\n135\nLine\n135\nMedium\nEnd\n", Text(side));
            // Angles wrap past 360: 135+270=405 gives 45, and 315+270=585 gives 225.
            side.Rotate(270);
            Assert.Equal("Hole\nCentre\nTriangle\n45\nHole\n45\nTriangle\n45\nHole\n225\nTriangle\n45\nLine\n45\nMedium\nEnd\n", Text(side));
        }

        /// <summary>
        /// A thin line drawn over a thick one leaves the thick line in place.
        /// </summary>
        [Fact]
        public void ThickerLaserLineWins()
        {
            ProductSide side = new ProductSide();
            side.DrawLaser(Machine.LaserType.Thick);
            side.DrawLaser(Machine.LaserType.Thin);
            Assert.Equal("Line\n0\nThick\nEnd\n", Text(side));
        }

        /// <summary>
        /// A single primary stays as it is, and two primaries mix (Red+Yellow is Orange). Once a
        /// mix exists, a further coat leaves it unchanged: Yellow+Blue gives Green, and the extra
        /// Red is ignored.
        /// </summary>
        [Theory]
        [InlineData("Red", "Red", "Red")]
        [InlineData("Orange", "Red", "Yellow")]
        [InlineData("Purple", "Blue", "Red")]
        [InlineData("Green", "Yellow", "Blue", "Red")]
        public void PaintMixesPrimariesAndKeepsMixes(string result, params string[] coats)
        {
            ProductSide side = new ProductSide();
            foreach (string coat in coats)
                side.ApplyPaint(System.Enum.Parse<Machine.PaintColor>(coat));
            Assert.Equal("Paint\n" + result + "\nEnd\n", Text(side));
        }

        [Fact]
        public void TurnedShapesAreEqualWhenTheyLookTheSame()
        {
            // The second flag is checked after a total turn of 90+315=405, which is 45. Round
            // matches at 90 and at 45, square only at 90, and triangle at neither.
            foreach (var (shape, quarter, eighth) in new[] { ("Round", true, true), ("Square", true, false), ("Triangle", false, false) })
            {
                ProductSide plain = new ProductSide();
                plain.Read(Reader("Hole\nCentre\n" + shape + "\n0\nEnd\n"));
                // Rotating the copy does not move plain; the triangle case would otherwise compare
                // equal.
                ProductSide turned = new ProductSide(plain);
                turned.Rotate(90);
                Assert.Equal(quarter, turned == plain);
                turned.Rotate(315);
                Assert.Equal(eighth, turned == plain);
                Assert.Equal(eighth, turned.Equals(plain));
            }
            ProductSide line = new ProductSide();
            line.DrawLaser(Machine.LaserType.Thin);
            ProductSide halfTurn = new ProductSide(line);
            halfTurn.Rotate(180);
            Assert.True(halfTurn == line);
            // Sides that compare equal must hash alike, or they would misbehave as dictionary
            // keys.
            Assert.Equal(line.GetHashCode(), halfTurn.GetHashCode());
        }

        [Fact]
        public void WrittenSideReadsBackEqual()
        {
            ProductSide side = new ProductSide();
            side.PunchTriangles(3);
            // The squares are punched after a 45-degree turn, so the round trip covers holes and
            // shapes at angles that differ.
            side.Rotate(45);
            side.PunchSquares(2);
            side.DrawLaser(Machine.LaserType.Thick);
            side.ApplyPaint(Machine.PaintColor.Yellow);
            ProductSide read = new ProductSide();
            read.Read(Reader(Text(side)));
            Assert.True(read == side);
            Assert.Equal(Text(side), Text(read));
            // An unknown keyword in the text makes Read throw InvalidDataException.
            Assert.Throws<InvalidDataException>(() => read.Read(Reader("Dent\nEnd\n")));
        }

        [Fact]
        public void ProductMarksOnlyTheSideThatIsUp()
        {
            Product p = new Product();
            p.Flip();
            p.PunchCircles(1);
            Product back = new Product();
            // A product's text is two sides in order. Flip made the second side the one that gets
            // punched, so the first side is just End.
            back.Read(Reader("End\nHole\nCentre\nRound\n0\nEnd\n"));
            Assert.True(p == back);
            // The equality operators must accept null on either side.
            Assert.True(p != null);
            Assert.False(null == back);
        }

        [Fact]
        public void MacFileSetsEachMachine()
        {
            // All six machines read from one shared reader in turn, each taking only its own
            // lines. The Flipper takes just its type line, so the order of reads matters.
            string mac = "Drill\nTriangle\n3\nRotator\n135\nPainter\nBlue\nLaser\nThick\nFlipper\nDrill\nOval\n1\n";
            StreamReader reader = Reader(mac);
            Machine[] m = Enumerable.Range(0, 6).Select(_ => new Machine(null)).ToArray();
            foreach (Machine machine in m)
                machine.ReadMachine(reader);
            Assert.Equal(Machine.DrillType.Triangle, m[0].TypeDrill);
            Assert.Equal(3, m[0].NumDrillHoles);
            Assert.Equal(Machine.RotatorAngle.Rotate135, m[1].RotateAngle);
            Assert.Equal(Machine.PaintColor.Blue, m[2].ColorPaint);
            Assert.Equal(Machine.LaserType.Thick, m[3].TypeLaser);
            Assert.Equal(Machine.MachineType.Flipper, m[4].Type);
            Assert.Equal(Machine.DrillType.Square, m[5].TypeDrill);
        }

        /// <summary>
        /// Runs on the game thread, whose working directory makes the Content paths resolve. Each
        /// label in the private MachineText must start a line of Unlocks.txt, followed by a comma.
        /// </summary>
        [Fact]
        public void UnlocksCoverEveryLabelAndEveryShippedLevelExists() => Run(() =>
        {
            Player.Initialize();
            string[] labels = Field<string[]>(new Machine(null), "MachineText");
            Assert.All(labels, l => Assert.Contains(File.ReadAllLines("Content/Machine/Unlocks.txt"), line => line.StartsWith(l + ",")));
            // With progress 4, "Rotate 90" is unlocked and "2 Round" is not. Level 6 has unlocks
            // and level 5 has none.
            Player.UpdateLocks(4);
            Assert.True(Player.IsUnlocked("Rotate 90"));
            Assert.False(Player.IsUnlocked("2 Round"));
            Assert.True(Player.HasUnlocks(6));
            Assert.False(Player.HasUnlocks(5));
            for (int level = 1; level <= 100; level++)
                Assert.True(File.Exists("Content/Levels/Products/" + level + ".Level"));
            Assert.False(File.Exists("Content/Levels/Products/101.Level"));
        });

        /// <summary>
        /// GameData is static state. Setting 1 after the write proves that the 37 comes back from
        /// Read.
        /// </summary>
        [Fact]
        public void GameDataWritesAndReadsProgress()
        {
            GameData.HighestLevel = 37;
            MemoryStream stream = new MemoryStream();
            StreamWriter writer = new StreamWriter(stream);
            GameData.Write(writer);
            writer.Flush();
            GameData.HighestLevel = 1;
            GameData.Read(new StreamReader(new MemoryStream(stream.ToArray())));
            Assert.Equal(37, GameData.HighestLevel);
        }

        /// <summary>
        /// Progress 40 with the trial off reaches level select.
        /// </summary>
        [Fact]
        public void LevelSelectionWrapsInItsRowAndStaysInRange() => Run(() =>
        {
            Choose(ToMainMenuBought(40), "Play");
            LevelSelectScreen select = Active<LevelSelectScreen>();
            Field(select, "levelNum", 9);
            Press(Buttons.DPadLeft);
            // Left from 9 wraps to the end of its row of eight (9 to 16), and Right from 16 wraps
            // back to 9.
            Assert.Equal(16, Field<int>(select, "levelNum"));
            Press(Buttons.DPadRight);
            Assert.Equal(9, Field<int>(select, "levelNum"));
            Press(Buttons.DPadUp);
            Press(Buttons.DPadUp);
            // The first Up goes from 9 to 1, and the second stays at 1 because there is no row
            // above.
            Assert.Equal(1, Field<int>(select, "levelNum"));
            Field(select, "levelNum", 97);
            Press(Buttons.DPadDown);
            // Down from 97 stays put, and the view's UpperLeft reads 73.
            Assert.Equal(97, Field<int>(select, "levelNum"));
            Assert.Equal(73, Field<int>(select, "UpperLeft"));
        });

        [Fact]
        public void LevelManagerWrapsInItsRowAndStaysOnSavedLevels() => Run(() =>
        {
            // Saves levels 101 to 108 in the editor's container, each as two empty sides.
            Directory.CreateDirectory(Container("Assembly Line Level Data"));
            for (int i = 101; i <= 108; i++)
                File.WriteAllText(Path.Combine(Container("Assembly Line Level Data"), i + ".Level"), "End\nEnd\n");
            Choose(ToMainMenuBought(101), "Editor");
            Press(Buttons.Start);
            Choose(Active<InEditorMenu>(), "Manager");
            LevelManagerScreen manager = Active<LevelManagerScreen>();
            Press(Buttons.DPadLeft);
            // Rows here hold six: Left from 101 wraps to 106.
            Assert.Equal(106, Field<int>(manager, "levelNum"));
            Press(Buttons.DPadRight);
            Assert.Equal(101, Field<int>(manager, "levelNum"));
            Press(Buttons.DPadDown);
            Assert.Equal(107, Field<int>(manager, "levelNum"));
            Press(Buttons.DPadRight);
            Press(Buttons.DPadRight);
            // Two presses Right from 107 end on 108, the last saved level.
            Assert.Equal(108, Field<int>(manager, "levelNum"));
            Press(Buttons.DPadUp);
            Press(Buttons.DPadUp);
            // Up from 108 lands on 102, and a second Up stays in the top row.
            Assert.Equal(102, Field<int>(manager, "levelNum"));
        });

        /// <summary>
        /// Logs its update and draw calls and can add or remove a screen during its update, which
        /// shows how ScreenManager copes with its list changing mid-frame.
        /// </summary>
        class Probe : Screen
        {
            public List<string> Log;
            public string Name;
            public Screen AddOnUpdate;
            public Screen RemoveOnUpdate;

            public override void Update(GameTime gameTime)
            {
                Log.Add("update " + Name);
                if (AddOnUpdate != null)
                    ScreenManager.AddScreen(AddOnUpdate);
                if (RemoveOnUpdate != null)
                    ScreenManager.RemoveScreen(RemoveOnUpdate);
            }

            public override void Draw(GameTime gameTime)
            {
                Log.Add("draw " + Name);
            }
        }

        [Fact]
        public void ScreenManagerRunsTheScreensOfTheFrameOldestFirst() => Run(() =>
        {
            List<string> log = new List<string>();
            Probe c = new Probe { Log = log, Name = "c", DrawScreen = true };
            Probe b = new Probe { Log = log, Name = "b", DrawScreen = false };
            Probe a = new Probe { Log = log, Name = "a", DrawScreen = true, AddOnUpdate = c, RemoveOnUpdate = b };
            ScreenManager.screens.Clear();
            ScreenManager.AddScreen(a);
            ScreenManager.AddScreen(b);
            ScreenManager.Update(new GameTime());
            ScreenManager.Draw(new GameTime());
            // b is removed by a's update before its turn and is never run. c, added during that
            // update, is not updated that frame but is drawn, since it has DrawScreen set.
            Assert.Equal(new[] { "update a", "draw a", "draw c" }, log);

            a.PreviousScreen = c;
            a.IsActive = true;
            // GoPrevious drops a from the list and makes c active and drawn.
            a.GoPrevious();
            Assert.Equal(new Screen[] { c }, ScreenManager.screens);
            Assert.True(c.IsActive && c.DrawScreen && !a.IsActive && !a.DrawScreen);
        });

        [Fact]
        public void InputManagerTellsNewPressesFromHeldOnes() => Run(() =>
        {
            InputManager input = new InputManager();
            PadStandIn.Hold(Buttons.A);
            PadStandIn.Hold(Buttons.DPadDown);
            PadStandIn.Hold(Buttons.LeftTrigger);
            // The first Update after the buttons are held reports new presses for A, DPad down and
            // the left trigger.
            input.Update();
            Assert.True(input.GPPressed(Buttons.A) && input.GPDown() && input.LTPressed() && !input.RTPressed());
            // A second Update with the buttons still held reports no new presses, but they still
            // read as held. Play's Run releases every button once the test ends.
            input.Update();
            Assert.False(input.GPPressed(Buttons.A) || input.GPDown() || input.LTPressed());
            Assert.True(input.GPIsPressed(Buttons.A) && input.GPIsDown() && !input.GPIsUp());
            Assert.Equal(1.0f, input.GPTriggers().Left);
            Assert.False(input.GPPressed(PlayerIndex.Two, Buttons.A));
        });
    }
}
