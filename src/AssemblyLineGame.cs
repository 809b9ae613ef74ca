/*
 * Sets up the XNA game that hosts everything else: the constructor asks for a fullscreen 1280x720
 * back buffer, Initialize brings up the shared static managers, and LoadContent queues the logo
 * screen and registers every texture, render target, sound and song under a short key. Each frame
 * Update polls input once and then lets ScreenManager, the right stick music skip and MusicManager
 * read that state, while Draw renders the screens before MusicManager. The managers are static, so
 * the order of these calls, not object references, decides what is ready when.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Managers;
using EasyStorage;

namespace AssemblyLine
{
    public class AssemblyLineGame : Game
    {
        /// <summary>
        /// Public, so code with a reference to the game can draw from this one generator; it stays
        /// null until Initialize runs.
        /// </summary>
        public Random random;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        InputManager inputManager;

        List<string> Songs;
        bool SongLoading = false;
        bool FirstSong = true;

        public AssemblyLineGame()
        {
            // With a variable time step, Update and Draw run once per frame and gameTime carries
            // the real elapsed time instead of a fixed 1/60 second, so time-based code must scale
            // by it.
            IsFixedTimeStep = false;
            graphics = new GraphicsDeviceManager(this);
            // Fullscreen and the preferred 1280x720 size are only requests, applied when the
            // graphics device is created after this constructor.
            graphics.IsFullScreen = true;
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // Gamer services are added as a component before base.Initialize, so they are
            // initialized and then updated every frame along with the other components.
            Components.Add(new Microsoft.Xna.Framework.GamerServices.GamerServicesComponent(this));
            random = new Random();
            inputManager = new InputManager();
            // One update before ScreenManager receives the input manager gives it a current state
            // to start from.
            inputManager.Update();
            ScreenManager.Initialize(graphics.GraphicsDevice, inputManager, this);
            SoundManager.Initialize(this);
            EasyStorageSettings.SetSupportedLanguages(Language.English);
            MusicManager.Initialize(Content);
            // base.Initialize comes last because it initializes the components and then calls
            // LoadContent, which relies on the managers set up above.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The logo screen is queued before any picture is registered, so it is the first
            // screen ScreenManager holds.
            LogoScreen l = new LogoScreen();
            l.Initialize();
            l.DrawScreen = true;
            l.IsActive = true;
            l.ShowMilliseconds = 5000;
            ScreenManager.AddScreen(l);
            
            // PictureManager must be initialized before any AddPicture call; each call pairs a
            // content path with the key that later GetPicture calls use, as the render targets
            // below show with PlateFront and PlateBack.
            PictureManager.Initialize(this);
            PictureManager.AddPicture("ControllerButtons/Start", "Start");
            PictureManager.AddPicture("ControllerButtons/Back", "Back");
            PictureManager.AddPicture("ControllerButtons/left_bumper", "LBumper");
            PictureManager.AddPicture("ControllerButtons/right_bumper", "RBumper");
            PictureManager.AddPicture("ControllerButtons/left_trigger", "LTrigger");
            PictureManager.AddPicture("ControllerButtons/right_trigger", "RTrigger");
            PictureManager.AddPicture("ControllerButtons/d-pad", "DPad");
            PictureManager.AddPicture("ControllerButtons/facebutton_a", "A");
            PictureManager.AddPicture("ControllerButtons/facebutton_b", "B");
            PictureManager.AddPicture("ControllerButtons/facebutton_x", "X");
            PictureManager.AddPicture("ControllerButtons/facebutton_y", "Y");

            PictureManager.AddPicture("Machine/ConveyorBelt", "ConveyorBelt");
            PictureManager.AddPicture("Machine/DiamondPlate", "DiamondPlate");
            PictureManager.AddPicture("Machine/Drill", "Drill");
            PictureManager.AddPicture("Machine/DrillBitAnim", "DrillBitAnim");
            PictureManager.AddPicture("Machine/Flipper", "Flipper");
            PictureManager.AddPicture("Machine/Laser", "Laser");
            PictureManager.AddPicture("Machine/PlateBack", "PlateBack");
            PictureManager.AddPicture("Machine/PlateFront", "PlateFront");
            PictureManager.AddPicture("Machine/Rotator", "Rotator");
            PictureManager.AddPicture("Machine/ShortBelt", "ShortBelt");
            PictureManager.AddPicture("Machine/SprayPaintAnim", "SprayPaintAnim");
            PictureManager.AddPicture("Machine/Paint", "Painter");
            PictureManager.AddPicture("Machine/LaserBeam", "LaserBeam");
            PictureManager.AddPicture("Machine/TriTopLeft", "TriTopLeft");
            PictureManager.AddPicture("Machine/TriTopRight", "TriTopRight");
            PictureManager.AddPicture("Machine/TriBottomLeft", "TriBottomLeft");
            PictureManager.AddPicture("Machine/TriBottomRight", "TriBottomRight");
            PictureManager.AddPicture("Machine/0Medium", "0Medium");
            PictureManager.AddPicture("Machine/0Thick", "0Thick");
            PictureManager.AddPicture("Machine/0Thin", "0Thin");
            PictureManager.AddPicture("Machine/1Medium", "1Medium");
            PictureManager.AddPicture("Machine/1Thin", "1Thin");
            PictureManager.AddPicture("Machine/1Thick", "1Thick");
            PictureManager.AddPicture("Machine/2Medium", "2Medium");
            PictureManager.AddPicture("Machine/2Thick", "2Thick");
            PictureManager.AddPicture("Machine/2Thin", "2Thin");
            PictureManager.AddPicture("Machine/3Medium", "3Medium");
            PictureManager.AddPicture("Machine/3Thick", "3Thick");
            PictureManager.AddPicture("Machine/3Thin", "3Thin");
            PictureManager.AddPicture("Machine/CirclePunch", "CirclePunch");
            PictureManager.AddPicture("Machine/SquarePunch", "SquarePunch");
            PictureManager.AddPicture("Machine/RotSquarePunch", "RotSquarePunch");
            PictureManager.AddPicture("Machine/TrianglePunch", "TrianglePunch");
            PictureManager.AddPicture("Machine/Plate","Plate");
            PictureManager.AddPicture("Machine/Grabber","Grabber");
            
            PictureManager.AddPicture("ScreenImages/Current", "Current");
            PictureManager.AddPicture("ScreenImages/Desired", "Desired");
            PictureManager.AddPicture("ScreenImages/Fade", "Fade");
            PictureManager.AddPicture("ScreenImages/Failure", "Failure");
            PictureManager.AddPicture("ScreenImages/Success", "Success");
            PictureManager.AddPicture("ScreenImages/SuccessWUnlock", "SuccessUnlock");
            PictureManager.AddPicture("ScreenImages/LevelSelector", "LevelSelector");
            PictureManager.AddPicture("ScreenImages/LevelSelect", "LevelSelect");
            PictureManager.AddPicture("ScreenImages/TitleSafe", "TitleSafe");
            PictureManager.AddPicture("ScreenImages/Instructions", "Instructions");
            PictureManager.AddPicture("ScreenImages/TrialMode", "TrialScreen");
            PictureManager.AddPicture("ScreenImages/StartMenuBkg", "MenuBack");
            PictureManager.AddPicture("ScreenImages/UpdateImage", "UpdateImage");
            PictureManager.AddPicture("ScreenImages/DeleteLevels", "DeleteImage");
            PictureManager.AddPicture("ScreenImages/Sure", "Sure");
            PictureManager.AddPicture("Machine/SelectMachine", "SelectMachine");
            
            PictureManager.AddPicture("Machine/Lock", "Lock");

            // The plate textures are registered a second time under separate keys, so
            // FinishedFront and FinishedBack start from the same images as PlateFront and
            // PlateBack.
            PictureManager.AddPicture("Machine/PlateFront", "FinishedFront");
            PictureManager.AddPicture("Machine/PlateBack", "FinishedBack");

            // These sizes are read from the plate textures, so the four render targets must be
            // created after those pictures are added; current and desired, front and back, all
            // match the plate dimensions.
            PictureManager.CreateRenderTarget(PictureManager.GetPicture("PlateFront").Width, PictureManager.GetPicture("PlateFront").Height, "CurrentFrontRender");
            PictureManager.CreateRenderTarget(PictureManager.GetPicture("PlateBack").Width, PictureManager.GetPicture("PlateBack").Height, "CurrentBackRender");

            PictureManager.CreateRenderTarget(PictureManager.GetPicture("PlateFront").Width, PictureManager.GetPicture("PlateFront").Height, "DesiredFrontRender");
            PictureManager.CreateRenderTarget(PictureManager.GetPicture("PlateBack").Width, PictureManager.GetPicture("PlateBack").Height, "DesiredBackRender");
            
            SoundManager.AddSound("Sound/belt", "Belt");
            SoundManager.AddSound("Sound/drill", "Drill", 50);
            SoundManager.AddSound("Sound/laser", "Laser", 50);
            SoundManager.AddSound("Sound/motor", "Rotator");
            SoundManager.AddSound("Sound/motor2", "Flipper", 60);
            SoundManager.AddSound("Sound/spray", "Spray");
            SoundManager.AddSound("Sound/click","Click",20);

            // MusicManager.LoadContent has to run before any AddSong call; each AddSong passes a
            // content path followed by two strings.
            MusicManager.LoadContent();
            MusicManager.AddSong("Music/B34", "B34", "Artist A");
            MusicManager.AddSong("Music/Nervous", "Nervous Refix", "Artist B");
            MusicManager.AddSong("Music/RememberTheName", "Remember the Name", "Artist C");
            MusicManager.AddSong("Music/Midnight", "Midnight", "Artist D");
        }

        protected override void UnloadContent()
        {
            SoundManager.StopAll();
        }
        protected override void Update(GameTime gameTime)
        {
            
            // Input is polled first so ScreenManager, the right stick check and MusicManager all
            // see the same state for this frame.
            inputManager.Update();
            ScreenManager.Update(gameTime);
            // Clicking the right stick skips to the next song whatever screen is active, because
            // this check sits outside ScreenManager.
            if (inputManager.GPPressed(Buttons.RightStick))
            {
                MusicManager.ForceNext();
            }
            MusicManager.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            // MusicManager draws after the screens, so whatever it draws lands on top of them.
            ScreenManager.Draw(gameTime);

            MusicManager.Draw();
            
            base.Draw(gameTime);
        }
    }
}
