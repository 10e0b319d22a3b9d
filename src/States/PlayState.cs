/*
 * Runs the in-game state. Init creates the overlay windows and script variables on first entry. On
 * every entry it applies the script toggles (noclip, debug window, terrain save and load), sets
 * physics gravity, shows the overlays and picks the music track. Each Update advances sound and
 * terrain, runs input and object updates inside the async update bracket, steps physics, and then
 * reacts to the console and menu keys and refreshes the FPS, debug and water overlays. Exit hides
 * the overlays and points the console back at this state.
 */
namespace GameFramework.States
{
#region Using Statements
using System;

using Axiom.Core;
using Axiom.Graphics;
using Axiom.Input;
using Axiom.FileSystem;
using Axiom.Math;

using Axiom.Overlays;
using Axiom.Collections;
using Axiom.Configuration;
using Axiom.Scripting;

using GameFramework.GUI;
using GameFramework.Objects;
using GameFramework.Objects.Agents;
using GameFramework.Input;
using GameFramework.AsyncUpdate;
using GameFramework.Script;
using GameFramework.Sound;
using GameFramework.Physics;

using GameFramework.Graphics;
#endregion

class PlayState : GameState
{
    private Axiom.Math.Vector3 Extents;

    private VoxelMap Map3d;

    // default constructor
    public PlayState(string name)
        : base(name)
    {
    }
    PlayerAgent player;
    Label GameOver;
    Label YouWin;

    // create the scene
    public override void Init()
    {
        // Windows and script variables are created only on first entry; everything after this
        // block runs on every entry.
        if (!initialized)
        {
            base.Init();
            
            // Windows are looked up later by name through Gui.Instance.Windows, so reusing ww for
            // the FPS window below does not lose this one.
            Window ww = new Window("WaterWindow");
            ww.Size = new Vector2(Global.RenderWindow.Width, Global.RenderWindow.Height);
            ww.Location = new Vector2(0, 0);

            Font font = Gui.Instance.Fonts["FPSText"];

            // An existing FPS window is reused, and only its label is refreshed.
            if (Gui.Instance.Windows.ContainsKey("FPSWindow"))
            {
                fpslabel = (Label)Gui.Instance.Windows["FPSWindow"].Find("FPSLabel");
                fpslabel.Text = ((int)Root.Instance.CurrentFPS).ToString();
            }
            else
            {
                ww = new Window("FPSWindow");
                ww.Location = new Vector2(0f, 0f);
                ww.Size = new Vector2(1f, 1f);
                ww.MaterialName = "bgui.window";
                font = Gui.Instance.Fonts["FPSText"];
                fpslabel = new Label("FPSLabel", ((int)Root.Instance.CurrentFPS).ToString(), font);
                fpslabel.Location = ww.Location;
                fpslabel.Size = new Vector2(150f, 64f);
                ww.AddElement(fpslabel);
            }
            // All five script variables are added together, so checking for noclipvar alone shows
            // whether they exist.
            if (!ScriptManager.Instance.Variables.ContainsKey("noclipvar"))
            {
                ScriptManager.Instance.Variables.Add("noclipvar", false);
                ScriptManager.Instance.Variables.Add("debug", false);
                ScriptManager.Instance.Variables.Add("loadterrain", false);
                ScriptManager.Instance.Variables.Add("saveterrain", false);
                ScriptManager.Instance.Variables.Add("terrainfilename", "");
                ScriptManager.Instance.Variables["noclipvar"] = false;
            }
        }

        // The terrain is attached and the environment set up once per new game, and the flag is
        // then cleared so later entries into this state do not repeat it.
        if (Global.NewGame)
        {
            Global.Terrain.Attach();
            DungeonMaster.Instance.SetupEnvironment();

            Global.NewGame = false;
            Global.CurrentGameState = Global.NewGameState.PlayGame;
        }

        if ((bool)ScriptManager.Instance.Variables["noclipvar"])
        {
            // Only player 0 is switched between noclip and walk.
            ObjectList.Instance.Players[0].SetMovement("noclip");
        }
        else
        {
            ObjectList.Instance.Players[0].SetMovement("walk");
        }

        if ((bool)ScriptManager.Instance.Variables["debug"])
        {
            Gui.Instance.Windows["DebugWindow"].Show();
        }
        else
        {
            Gui.Instance.Windows["DebugWindow"].Hide();
        }

        // Save runs before load, so with both flags set the current terrain is written and then
        // read back from the same file. Each flag is cleared after use, which makes them one-time
        // requests.
        if ((bool)ScriptManager.Instance.Variables["saveterrain"])
        {
            Global.Terrain.VoxelMap.Save((string)ScriptManager.Instance.Variables["terrainfilename"]);
            ScriptManager.Instance.Variables["saveterrain"] = false;
        }

        if ((bool)ScriptManager.Instance.Variables["loadterrain"])
        {
            Global.Terrain.VoxelMap.Load((string)ScriptManager.Instance.Variables["terrainfilename"]);
            Global.Terrain.UpdateAllFromVoxMap(Global.Terrain.VoxelMap);
            ScriptManager.Instance.Variables["loadterrain"] = false;
        }
        
        PhysicsManager.Instance.Gravity = new Vector3(0, -1000, 0);

        Gui.Instance.Windows["WaterWindow"].Show();
        // The HUD window exists only after player 0's setup has found its index.
        if (Gui.Instance.Windows.ContainsKey("PlayerInfoWindow0"))
        {
            Gui.Instance.Windows["PlayerInfoWindow0"].Show();
        }
        // The three tracks take turns, as in DungeonMaster.LoadLevel.
        SoundManager.Instance.SetMusic("mod" + ((DungeonMaster.Instance.Level - 1) % 3));
        Gui.Instance.Windows["FPSWindow"].Hide();
        base.Init();
    }

    public override void Exit()
    {
        Gui.Instance.Windows["DebugWindow"].Hide();
        ConsoleState cs = (ConsoleState)GameStateMachine.Instance.Find("ConsoleState");
        // Makes the console state hand control back to PlayState.
        cs.NextStateName = "PlayState";
        
        if (Gui.Instance.Windows.ContainsKey("PlayerInfoWindow0"))
        {
            Gui.Instance.Windows["PlayerInfoWindow0"].Hide();
        }

        Gui.Instance.Windows["WaterWindow"].Hide();

        base.Exit();
    }

    public void WriteDebugLine(string str)
    {
        Window win = Gui.Instance.Windows["DebugWindow"];
        Label lastline = (Label)win.Find("Debug/LastLine");
        ListBox listbox = (ListBox)win.Find("DebugBox");

        // Each row takes the text of the row after it, so row 0's text is dropped, and the new
        // text goes to the Debug/LastLine label.
        for (int i = 0; i < listbox.Children.Count - 1; i++)
        {
            listbox.Children[i].Text = listbox.Children[i + 1].Text;
        }
        lastline.Text = str;
    }

    Label fpslabel;
    Water water;
    float counter = 0;

    public override void Update(float timesincelast)
    {
        base.Update(timesincelast);

        Global.timeSinceStart += timesincelast;

        SoundManager.Instance.Update();
        Global.Terrain.Update();

        // update
        AsyncUpdateManager.Instance.AsyncUpdateBegin(timesincelast);
        GameFramework.Input.InputHandler.Instance.Update("PlayerMovementContext");
        ObjectList.Instance.Update(timesincelast);
        AsyncUpdateManager.Instance.AsyncUpdateEnd();
        PhysicsManager.Instance.Update(timesincelast);

        // The console key is read from player 0's controls, and the menu key from the handler's
        // default controls.
        if (InputHandler.Instance.ControlsArray[0].NewPressed("ConsoleButton"))
        {
            GameStateMachine.Instance.SetState("ConsoleState");
        }

        fpslabel.Text = ((int)Root.Instance.CurrentFPS).ToString();

        if (InputHandler.Instance.Controls.NewPressed("Menu"))
        {
            GameStateMachine.Instance.SetState("PauseState");
        }

        // Logs player 0's position every frame.
        WriteDebugLine(ObjectList.Instance.Players[0].Position.ToString());

        Axiom.Graphics.MaterialManager.Instance.GetByName("NinjasRInvisible").GetTechnique(0).GetPass(0).FragmentProgramParameters.SetNamedConstant("time", new Vector3(counter, 0, 0));
        // The full-screen water window changes material depending on whether the main camera is at
        // or below the water height.
        if(Global.Cam.Position.y <= Global.WaterHeight)
            Gui.Instance.Windows["WaterWindow"].MaterialName = "Water";
        else
            Gui.Instance.Windows["WaterWindow"].MaterialName = "NotWater";

        // The counter moves a fixed step per frame, not per second, so the shader's time follows
        // the frame rate.
        counter += .0001f;
        
        base.Update(timesincelast);
    }
}
}
