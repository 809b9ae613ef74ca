/*
 * Holds a line of twelve machines that each act on a product, along with the desired product a
 * level asks for, and compares the two. The machines sit in a 6-by-2 grid and take turns while a
 * run is in progress. Start gives control to machine 0, and each NextMachine call passes it on
 * until machine 11 is done. The current product is rebuilt on demand: it is reset, then every
 * machine processes it in index order. Level and machine layouts are read from and written to
 * streams or files, and each loader reports failure by returning false rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Managers;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace AssemblyLine
{
    class Assembly
    {
        /// <summary>
        /// The target product read from a level; current is the product the machines build.
        /// </summary>
        Product desired;
        Product current;

        /// <summary>
        /// Always holds twelve entries, all created in the constructor; every index in this class
        /// relies on that fixed count.
        /// </summary>
        List<Machine> machines = new List<Machine>(12);

        Vector2 assemblyPosition;
        int productFrame;
        bool running;
        /// <summary>
        /// Index of the machine that has control during a run; reaching 12 ends the run.
        /// </summary>
        int currMachine;
        SpriteFont fnt;

        /// <summary>
        /// Editing cursor, from 0 to 11, used by SetMachine and by the highlight in Draw.
        /// </summary>
        int SelectedMachine = 0;

        bool drawSelected = false;

        /// <summary>
        /// Only LoadLevel(StreamReader) sets this. The custom-level loaders clear it before calling
        /// Player and return it afterwards, so it tells them whether that method succeeded during
        /// the call.
        /// </summary>
        bool levelLoaded = false;
        public bool Running
        {
            get { return running; }
        }

        public bool DrawSelected
        {
            get { return drawSelected; }
            set { drawSelected = value; }
        }

        public Vector2 Position
        {
            get { return assemblyPosition; }
            set { assemblyPosition = value; }
        }

        public int ProductFrame
        {
            get { return productFrame; }
            set { productFrame = value; }
        }

        public SpriteFont Font
        {
            get { return fnt; }
        }

        public bool CorrectProduct
        {
            // Rebuilds current from the machines first, so the comparison uses the present layout
            // rather than a stale product; the comparison itself is Product's == operator.
            get { 
                UpdateProduct();
                return desired == current;
            }
        }

        public Product Current
        {
            get { return current; }
        }
        public Product Desired
        {
            get { return desired; }
        }

        public Assembly()
        {
            desired = new Product();
            current = new Product();

            for (int machineNum = 0; machineNum < 12; machineNum++)
            {
                int x, y;
                // Six columns 120 pixels apart and two rows 150 apart; for example, machine 7
                // lands at (120, 150).
                x = (machineNum % 6) * 120;
                y = (machineNum / 6) * 150;
                Machine M = new Machine(this);
                M.Position = new Vector2(x, y);
                M.Type = Machine.MachineType.Conveyor;
                M.State = Machine.MachineState.Idle;
                machines.Add(M);
            }
            assemblyPosition = new Vector2(0, 0);

            fnt = ScreenManager.game.Content.Load<SpriteFont>("Fonts/Futurist8");
        }

        public void Clear()
        {
            foreach (Machine M in machines)
            {
                M.Type = Machine.MachineType.Conveyor;
            }
        }

        public void Start()
        {
            // Calling Start again during a run does nothing, so a run in progress is never
            // restarted.
            if (running)
                return;

            productFrame = 0;

            currMachine = 0;
            machines[currMachine].TakeControl();
            running = true;
        }

        public void NextMachine()
        {
            if (!running)
                return;
            currMachine++;
            // Machine 11 has no successor, so the run ends here instead of indexing past the list.
            if (currMachine == 12)
            {
                running = false;
                return;
            }
            machines[currMachine].TakeControl();
        }

        public void SelectFirst()
        {
            SelectedMachine = 0;
        }
        public void SelectNext()
        {
            SelectedMachine++;
            SelectedMachine %= 12;
        }
        public void SelectPrev()
        {
            SelectedMachine--;
            // The C# remainder keeps the sign of its operand, so stepping back from 0 gives -1,
            // which is wrapped to 11 below.
            SelectedMachine %= 12;
            if (SelectedMachine == -1)
                SelectedMachine = 11;
        }

        public void Update(GameTime gameTime)
        {
            foreach (Machine M in machines)
            {
                M.Update(gameTime);
            }
        }

        public void Draw()
        {
            // Iterates backwards so that machine 0 is drawn last, on top of the machines drawn
            // before it.
            for (int machineNum = 11; machineNum >= 0; machineNum--)
            {
                machines[machineNum].Draw(assemblyPosition);
            }
            if (drawSelected)
            {
                int x, y;
                // Uses the same grid formula as the constructor, so the highlight sits exactly
                // over the selected machine.
                x = (SelectedMachine % 6) * 120;
                y = (SelectedMachine / 6) * 150;
                Vector2 pos = new Vector2(x, y);
                ScreenManager.spriteBatch.Draw(PictureManager.GetPicture("SelectMachine"), pos + assemblyPosition, Color.White);
            }
        }

        public void SetMachine(Machine M)
        {
            machines[SelectedMachine].Set(M);
        }

        // Methods for Loading, Saving from here on...
        public bool LoadMachine(string machineFile)
        {
            try
            {
                int count;
                using StreamReader reader = new StreamReader(machineFile);

                // The first line gives how many machine records follow. A count above 12, a
                // malformed number or a read error throws, and the method returns false; machines
                // read before that point keep their new data.
                count = int.Parse(reader.ReadLine());
                for (int machineNum = 0; machineNum < count; machineNum++)
                {

                    machines[machineNum].ReadMachine(reader);
                }
                // Slots beyond the saved count become conveyors, so no earlier layout remains in
                // them.
                for (int machineNum = count; machineNum < 12; machineNum++)
                {
                    machines[machineNum].Type = Machine.MachineType.Conveyor;
                }
                reader.Close();


                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool LoadLevel(StreamReader reader)
        {
            try
            {
                // Reads only the desired product; levelLoaded records the outcome for
                // LoadCustomLevel and LoadCustomLevelOld.
                desired.Read(reader);
                levelLoaded = true;
                return true;
            }
            catch
            {
                levelLoaded = false;
                return false;
            }
        }

        public bool LoadCustomLevelOld(string levelFile)
        {
            try
            {
                levelLoaded = false;
                // Clearing the flag first means a stale true from an earlier load cannot be
                // returned.
                Player.ReadLevelOld(levelFile, this);
                return levelLoaded;
            }
            catch
            {
                return false;
            }
        }

        public bool LoadCustomLevel(string levelFile)
        {
            try
            {
                levelLoaded = false;
                Player.ReadLevel(levelFile, this);
                return levelLoaded;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike the stream overload, this overload never changes levelLoaded.
        /// </summary>
        public bool LoadLevel(string levelFile)
        {
            try
            {
                using StreamReader reader = new StreamReader(levelFile);
                desired.Read(reader);
                reader.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SaveDesired(StreamWriter writer)
        {
            try
            {
                desired.Write(writer);
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Writes the product the machines built, not the desired one.
        /// </summary>
        public bool SaveLevel(StreamWriter writer)
        {
            try
            {
                current.Write(writer);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool SaveLevel(string levelFile)
        {
            try
            {
                StreamWriter writer = new StreamWriter(levelFile);
                current.Write(writer);
                writer.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void LevelChange()
        {
            foreach (Machine M in machines)
            {
                // Only locked machines are replaced; all other machines keep their type across a
                // level change.
                if (M.IsLocked())
                    M.Type = Machine.MachineType.Conveyor;
            }
        }

        public void UpdateProduct()
        {
            // Starts from an empty product and lets each machine handle it in index order, so the
            // result depends on the order of the machines.
            current.Reset();
            foreach (Machine M in machines)
            {
                M.HandleProduct(current);
            }
        }

        public Texture2D GetDesiredFront()
        {
            // Each of the four views renders into its own named target.
            return desired.GetFrontImage(PictureManager.GetTarget("DesiredFrontRender"));
        }
        public Texture2D GetDesiredBack()
        {
            return desired.GetBackImage(PictureManager.GetTarget("DesiredBackRender"));
        }
        public Texture2D GetCurrentFront()
        {
            return current.GetFrontImage(PictureManager.GetTarget("CurrentFrontRender"));
        }
        public Texture2D GetCurrentBack()
        {
            return current.GetBackImage(PictureManager.GetTarget("CurrentBackRender"));
        }

        public void Randomize()
        {
            foreach (Machine M in machines)
                M.Randomize();
        }

        public void Reset()
        {
            // Ends the run and takes control away from every machine, so no machine is still in
            // control when the next Start hands control to machine 0.
            running = false;
            foreach (Machine M in machines)
                M.CedeControl();
            currMachine = 0;
        }
    }
}
