/*
 * Starts the game. It builds the engine root from the engine config and adds the resource archives
 * listed in that same XML. Next it creates the script, sound and physics managers, registers
 * sounds and parses the option scripts, and only then initializes the render window. The
 * subsystems that need the window follow, and window-size variables are added before the GUI
 * scripts are parsed. It then sets up the scene manager, camera, viewport and sky, fills the game
 * state machine, enters the logo state and hands control to the render loop.
 */
using Axiom.Configuration;
using Axiom.Core;
using Axiom.Graphics;
using GameFramework.AsyncUpdate;
using GameFramework.GUI;
using GameFramework.Input;
using GameFramework.Pathfinding;
using GameFramework.Physics;
using GameFramework.Script;
using GameFramework.Sound;
using GameFramework.States;

namespace GameFramework
{
    class Program
    {
        static void Main(string[] args)
        {
            string configfilename = "EngineConfig.xml";
            string logfilename = "AxiomExample.log";

            // The same XML file is given to the engine root and read again below for resource
            // paths.
            Global.GameRoot = new Root(configfilename, logfilename);

            // Global.FrameStarted runs at the start of every frame the root renders.
            Global.GameRoot.FrameStarted += Global.FrameStarted;

            EngineConfig config = new EngineConfig();
            config.ReadXml(configfilename);

            foreach (EngineConfig.FilePathRow frow in config.FilePath)
            {
                // Each FilePath row adds one archive location with its archive type.
                ResourceManager.AddCommonArchive(frow.src, frow.type);
            }

            // These managers are not kept in locals; the code below reaches them through their
            // Instance properties.
            new ScriptManager();
            Global.NewGame = true;
            new SoundManager();
            // Each file is registered under a short name, which is what PlaySound later asks for,
            // for example menusound.
            SoundManager.Instance.RegisterSound("menusound.wav", "menusound", SoundType.EFFECT);
            SoundManager.Instance.RegisterSound("rock.wav", "rock", SoundType.EFFECT);
            SoundManager.Instance.RegisterSound("bugbite.wav", "bugbite", SoundType.EFFECT);
            SoundManager.Instance.RegisterSound("Shiny Metal Rods.mp3", "mod0", SoundType.MUSIC);
            SoundManager.Instance.RegisterSound("mod1.mp3", "mod1", SoundType.MUSIC);
            SoundManager.Instance.RegisterSound("mod2.mp3", "mod2", SoundType.MUSIC);
            new PhysicsManager();
            // Picks the first render system the engine offers.
            Global.GameRoot.RenderSystem = Root.Instance.RenderSystems[0];

            ScriptManager.Instance.Parse("DisplayOptions.xml");
            ScriptManager.Instance.Parse("AudioOptions.xml");

            // Initialize(true) creates the render window, so everything that needs the window
            // comes after this line.
            Global.RenderWindow = Root.Instance.Initialize(true);

            //load things that need a RenderWindow
            new InputHandler(Global.RenderWindow);
            new Gui();
            new AsyncUpdateManager(3);
            new ObjectList();
            new PathMachine();
            new DungeonMaster();

            ScriptManager.Instance.Variables.Add("WindowWidth", Global.RenderWindow.Width);
            ScriptManager.Instance.Variables.Add("WindowHeight", Global.RenderWindow.Height);
            // Derived sizes are rounded down to int: a height of 768 gives 192 and 384.
            ScriptManager.Instance.Variables.Add("QuarterWindowHeight", (int)(Global.RenderWindow.Height / 4.0f));
            ScriptManager.Instance.Variables.Add("HalfWindowHeight", (int)(Global.RenderWindow.Height / 2.0f));
            ScriptManager.Instance.Variables.Add("HalfWindowWidth", (int)(Global.RenderWindow.Width / 2.0f));

            //Parse scripts
            ScriptManager.Instance.Parse("MenuGui.xml");
            ScriptManager.Instance.Parse("ExitGui.xml");
            ScriptManager.Instance.Parse("ConsoleGui.xml");
            ScriptManager.Instance.Parse("DebugGui.xml");
            ScriptManager.Instance.Parse("OptionsGui.xml");

            // The GUI starts hidden.
            Gui.Instance.Hide();

            Global.Mgr = Global.GameRoot.SceneManagers.GetSceneManager(SceneType.Generic);
            // This is the first player's camera; the multiplayer setup state looks up PlayerCam1
            // to PlayerCam3 by the same naming and reads the player index from the last character.
            Global.Cam = Global.Mgr.CreateCamera("PlayerCam0");
            Global.Cam.Position = new Axiom.Math.Vector3(0, 0, 500);
            Global.Cam.LookAt(new Axiom.Math.Vector3(0, 0, -300));
            Global.Cam.Near = 5;

            Viewport viewp =
                Global.RenderWindow.AddViewport(Global.Cam);
            viewp.BackgroundColor = Axiom.Core.ColorEx.Blue;

            // The aspect ratio comes from the viewport's pixel size; 1024 by 768 gives about
            // 1.333.
            Global.Cam.AspectRatio = (float)viewp.ActualWidth / viewp.ActualHeight;
            // Full white ambient light.
            Global.Mgr.AmbientLight = new Axiom.Core.ColorEx(1, 1, 1);

            Global.Mgr.ShadowTechnique = ShadowTechnique.TextureModulative;
                      
            Global.Mgr.SetSkyBox(true, "Skybox/Dusty", 5000);

            // States are registered by name, and SetState and Find pick them by that name.
            GameStateMachine machine = new GameStateMachine();
            machine.AddState(new LogoState("LogoState"));
            machine.AddState(new LoadingState("LoadingState"));
            machine.AddState(new MenuState("MenuState"));
            machine.AddState(new PlayState("PlayState"));
            machine.AddState(new LoadingState("LoadingState"));
            machine.AddState(new LevelUpState("LevelUpState"));
            machine.AddState(new LevelEditorState("LevelEditorState"));
            machine.AddState(new ExitState("ExitState"));
            machine.AddState(new CreditsState("CreditsState"));
            machine.AddState(new OptionsState("OptionsState"));
            machine.AddState(new ConsoleState("ConsoleState"));
            machine.AddState(new GameOverState("GameOverState"));
            machine.AddState(new MultiplayerState("MultiplayerState"));
            machine.AddState(new PauseState("PauseState"));
            machine.AddState(new YouWinState("YouWinState"));
            machine.AddState(new MultWinState("MultWinState"));
            machine.AddState(new MultiplayerSetupState("MultiplayerSetupState"));
            machine.AddState(new MultiplayerPlayerSetupState("MultiplayerPlayerSetupState"));
            machine.AddState(new KeyboardState("KeyboardState"));

            machine.SetState("LogoState");

            // StartRendering runs the frame loop and returns only when rendering stops.
            Global.GameRoot.StartRendering();
        }
    }
}
