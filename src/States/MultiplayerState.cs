/*
 * Runs a split-screen match for one to four local players as a GameState. LoadTerrain loads the
 * chosen level and scatters pickups, Init builds the scene, GUI and players, Update drives sound,
 * terrain, input, objects and physics every frame, and Exit returns the window to a single full
 * viewport. Each player owns a viewport and a camera named "PlayerCam" plus its index, and the
 * before-viewport-update handler uses that index to give each viewport its own HUD and options
 * menu. A player who joins mid-game gets a new camera and viewport, and the layout slides to its
 * new split through paired LerpEffects with a 0.5 duration. LoadTerrain must run before Init in a
 * new game, because LoadLevel, SpawnPlayer and the viewport handler read the level it looks up.
 */
using System;
using Axiom.Math;
using Axiom.Core;
using Axiom.Graphics;
using Axiom.Input;

using GameFramework.Script;
using GameFramework.Effects;
using GameFramework.GUI;
using GameFramework.Objects;
using GameFramework.Objects.Agents;
using GameFramework.Objects.Weapons;
using GameFramework.Input;
using GameFramework.Settings;
using GameFramework.Graphics;
using GameFramework.Movement;
using GameFramework.Multiplayer;
using GameFramework.DungeonMasterMachine;
using GameFramework.Physics;
using GameFramework.Physics.CollisionShapes;

namespace GameFramework.States
{
    /// <summary>
    /// Match settings are plain properties set from outside. Of them, the shown code reads
    /// LevelName and PlayerTeams, and GameType is built from GameTypeName. Per-player menu state
    /// lives in the parallel InMenu, CurrentLB and CurrentCB arrays, indexed 0 to 3 by player.
    /// </summary>
    class MultiplayerState : GameState
    {
        private Vector3 Extents;
        private VoxelMap Map3d;
        private PlayerAgent player;
        /// <summary>
        /// Two lerps per viewport, at 2i and 2i+1 for viewport i. The even one moves the (left,
        /// top) corner and the odd one the (width, height) size, both as fractions of the window,
        /// so eight cover the four viewports.
        /// </summary>
        private LerpEffect[] effects = { new LerpEffect(), new LerpEffect(), new LerpEffect(), new LerpEffect(),
            new LerpEffect(), new LerpEffect(), new LerpEffect(), new LerpEffect() };
        private Label GameOver, YouWin;
        private Label fpslabel;
        /// <summary>
        /// Count of active players and viewports, starting at 1. Init creates players until
        /// ObjectList holds this many, and CheckForNewPlayer raises it by one per join, never past
        /// 4.
        /// </summary>
        private int numplayers = 1;
        public int NumPlayers
        {
            get
            {
                return numplayers;
            }
            set
            {
                numplayers = value;
            }
        }
        /// <summary>
        /// Whether player i has its options menu open. It is toggled by that player's Menu control,
        /// and while it is true DisplayOptions keeps the player's IgnoreMovement on.
        /// </summary>
        private bool[] InMenu = new bool[4];
        /// <summary>
        /// The list box player i navigates. DisplayOptions sets it to the options list while it is
        /// null, ControlsAction switches it to the controls list and MenuBack switches it back. It
        /// is reset to null when the menu closes, so the menu reopens on the options list.
        /// </summary>
        private ListBox[] CurrentLB = new ListBox[4];
        /// <summary>
        /// Combo box inside the selected row of CurrentLB[i], found afresh by FindComboBox on each
        /// menu update. It is null when the row has none, and then Left and Right do nothing.
        /// </summary>
        private ComboBox[] CurrentCB = new ComboBox[4];
        /// <summary>
        /// Test rocks made on the first CreatePhysObject press, with the three arrays parallel by
        /// rock index. Because physobj stays non-null after that, the set is built only once per
        /// state object.
        /// </summary>
        private Entity[] physobj;
        private SceneNode[] physnode;
        private RigidBody[] physbody;
        /// <summary>
        /// True while the viewport lerps run; UpdateEffects applies them to the viewports only
        /// while this is set.
        /// </summary>
        private bool intransition;
        private Water water;

        private string levelname;
        private int numrounds;
        private int timelimit;
        private int maxkills;
        private string gametypename;
        private MultiplayerGameType gametype;
        /// <summary>
        /// Team for each player index, read by Init for the first players up to four. It must be
        /// set with at least that many entries before Init; team 1 gets the black model and any
        /// other value the white one.
        /// </summary>
        private int[] playerteams;
        /// <summary>
        /// Level entry that LoadTerrain looks up from LevelName. LoadLevel, SpawnPlayer and the
        /// viewport handler all read it, so LoadTerrain has to run first.
        /// </summary>
        private LevelInfoItem level;

        public int[] PlayerTeams
        {
            get
            {
                return playerteams;
            }
            set
            {
                playerteams = value;
            }
        }

        public string LevelName
        {
            get
            {
                return levelname;
            }
            set
            {
                levelname = value;
            }
        }

        public int NumRounds
        {
            get
            {
                return numrounds;
            }
            set
            {
                numrounds = value;
            }
        }

        public int TimeLimit
        {
            get
            {
                return timelimit;
            }
            set
            {
                timelimit = value;
            }
        }

        public int MaxKills
        {
            get
            {
                return maxkills;
            }
            set
            {
                maxkills = value;
            }
        }

        public string GameTypeName
        {
            get
            {
                return gametypename;
            }
            set
            {
                gametypename = value;
                // The match ignores case because both sides go through ToLower. A name other than
                // the two below stores the name but leaves GameType as it was, and a null name
                // throws at ToLower after it has been stored.
                if (value.ToLower() == "deathmatch")
                {
                    // Only Deathmatch is handed this state; TeamDeathmatch is built without it.
                    gametype = new Deathmatch(this);
                }
                else if (value.ToLower() == "team deathmatch")
                {
                    gametype = new TeamDeathmatch();
                }
            }
        }

        public MultiplayerGameType GameType
        {
            get
            {
                return gametype;
            }
        }

        public MultiplayerState(string name)
            : base(name)
        {
        }

        public void LoadTerrain()
        {
            // Looks the level up by name; every later use of the level in this state reads this
            // field.
            level = LevelInfo.Instance.ItemNames[LevelName];
            DungeonMaster.Instance.ClearLevel();
            DungeonMaster.Instance.LoadTerrain(level.TerrainFile, level.WaterLevel);

            // Initialize Pickups 
            Random r = new Random();
            // Scatters 100 pickups; nothing here keeps a reference to them after the loop.
            for (int i = 0; i < 100; i++)
            {
                // Select Random object
                int element = r.Next(11);

                // Initialize
                PickUpObj.PickUpObjType type;
                // r.Next(11) gives 0 to 10. A Flamethrower therefore comes up 1 time in 11, a
                // TerrainGrenadeWeapon 1 in 11, and HP the other 9 in 11.
                if (element == 0)
                    type = PickUpObj.PickUpObjType.Flamethrower;
                else if (element == 1)
                    type = PickUpObj.PickUpObjType.TerrainGrenadeWeapon;
                else
                    type = PickUpObj.PickUpObjType.HP;

                PickUpObj pickup = new PickUpObj();
                // The position set next is uniform from 0 to 20000 on each axis; for example,
                // NextDouble 0.25 gives 5000.
                pickup.SetType(type);

                // Set spawner Random Position
                pickup.Position = new Vector3((float)r.NextDouble() * 20000, (float)r.NextDouble() * 20000, (float)r.NextDouble() * 20000);
            }
        }

        public override void Init()
        {
            // This block runs on an Init after a new game is flagged, before the one-time setup
            // below. It needs level from LoadTerrain, and it clears the flag so that coming back
            // to this state later does not reload the level.
            if (Global.NewGame)
            {
                Global.Terrain.Attach();
                DungeonMaster.Instance.SetupEnvironment();
                // Load props and enemies, which LoadTerrain cleared with the level
                LoadLevel();
                // Players left from an earlier game, a single-player one's included, are readied
                // as new ones.
                foreach (PlayerAgent p in ObjectList.Instance.Players)
                {
                    SetUpPlayer(p);
                }
                Global.NewGame = false;
                Global.CurrentGameState = Global.NewGameState.MultiplayerGame;
            }

            // Guarded by initialized, so the scene manager, light, GUI script, FPS window, script
            // variables and music are set up once per state object. The rest of Init runs on every
            // entry.
            if (!initialized)
            {
                base.Init();

                new DungeonMaster();
                ScriptManager.Instance.Parse("MultiplayerOptionsGui.xml");

                // Make Default Scene Manager
                Global.Mgr = Global.GameRoot.SceneManagers.GetSceneManager(SceneType.Generic);
                Global.Mgr.AmbientLight = new ColorEx(1, 1, 1);

                // Make Defualt Light
                Light myLight;
                // GetLight throws when no light of that name exists, and the catch then creates
                // it. A light left in the scene manager from an earlier entry is reused and has
                // its settings reapplied.
                try
                {
                    myLight = Global.Mgr.GetLight("Light1");
                }
                catch
                {
                    myLight = Global.Mgr.CreateLight("Light1");
                }

                myLight.Type = LightType.Directional;
                myLight.Direction = new Vector3(0, -1, 0);
                myLight.Position = new Vector3(9000, 12500, 9000);
                myLight.Diffuse = new ColorEx(0.7f, 0.7f, 0.7f);
                myLight.Specular = new ColorEx(1, 1, 1);

                // Initialize FPS window
                InitializeOptionsMenus();
                // The FPS window and label are reused if an earlier state made them; otherwise
                // they are built here at the top left with a 150 by 64 label. fpslabel must be set
                // on both paths, because Update writes to it every frame.
                if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("FPSWindow"))
                {
                    fpslabel = (Label)GameFramework.GUI.Gui.Instance.Windows["FPSWindow"].Find("FPSLabel");
                    fpslabel.Text = ((int)Root.Instance.CurrentFPS).ToString();
                }
                else
                {
                    Window fpswin = new Window("FPSWindow");
                    fpswin.Location = new Vector2(0, 0);
                    fpswin.Size = new Vector2(1, 1);
                    fpswin.MaterialName = "bgui.window";
                    Font fpsfont = GUI.Gui.Instance.Fonts["FPSText"];
                    fpslabel = new Label("FPSLabel", ((int)Root.Instance.CurrentFPS).ToString(), fpsfont);
                    fpslabel.Location = fpswin.Location;
                    fpslabel.Size = new Vector2(150, 64);
                    fpswin.AddElement(fpslabel);
                }

                // Dictionary.Add throws on duplicate keys, and PlayState may have added these
                // already, so they are added only when missing.
                if (!ScriptManager.Instance.Variables.ContainsKey("noclipvar"))
                {
                    ScriptManager.Instance.Variables.Add("noclipvar", false);

                    ScriptManager.Instance.Variables.Add("debug", false);
                    ScriptManager.Instance.Variables.Add("loadterrain", false);
                    ScriptManager.Instance.Variables.Add("saveterrain", false);
                    ScriptManager.Instance.Variables.Add("terrainfilename", "");
                    ScriptManager.Instance.Variables["noclipvar"] = false;
                }

                GameFramework.Sound.SoundManager.Instance.RegisterSound("Shiny Metal Rods.mp3", "mod0", GameFramework.Sound.SoundType.MUSIC);
            }

            // Everything from here on runs on each entry to the state, not just the first.
            GUI.Gui.Instance.MainOverlay.Show();
            GameFramework.Sound.SoundManager.Instance.SetMusic("mod0");

            // Re-Initialize Physics
            GameFramework.Physics.PhysicsManager.Instance.Gravity = new Vector3(0, -1000, 0);

            // Initialize Options
            DisplayOptions(0);
            // Each DisplayOptions call hides that player's options window if it exists and clears
            // IgnoreMovement for a player already present. It opens the menu instead if InMenu
            // still holds true from an earlier entry.
            DisplayOptions(1);
            DisplayOptions(2);
            DisplayOptions(3);

            // Attach viewport update event handler
            Global.RenderWindow.BeforeViewportUpdate += new ViewportUpdateEventHandler(RenderWindow_BeforeViewportUpdate);

            // Lays out viewports 0 to numplayers-1 for the current count, so returning with
            // players already joined restores their split screen.
            SetupExistingViewports();

            // Fills ObjectList up to numplayers. Players left from before count toward it, so none
            // are made if enough exist.
            while (ObjectList.Instance.Players.Count < numplayers)
            {
                CreatePlayer();
            }

            // Dresses at most four players and stops early when fewer exist.
            for (int i = 0; i < 4; ++i)
            {
                if (i >= ObjectList.Instance.Players.Count)
                    break;

                ObjectList.Instance.Players[i].ResetModel();
                // Both models are shifted 15 units along the local X axis and turned a quarter
                // turn about Y.
                if (playerteams[i] == 1)
                    ObjectList.Instance.Players[i].SetModel("black_deity.mesh", new Vector3(-15, 0, 0), Quaternion.FromAngleAxis((float)Math.PI / 2, Vector3.UnitY) * Quaternion.Identity);
                else
                    ObjectList.Instance.Players[i].SetModel("white_deity.mesh", new Vector3(-15, 0, 0), Quaternion.FromAngleAxis((float)Math.PI / 2, Vector3.UnitY) * Quaternion.Identity);
                ObjectList.Instance.Players[i].SetBaseAnimation("stand", 1, true);
            }

            // Hidden here. The viewport handler only hides it again for viewports 1 to 3 and never
            // shows it.
            GameFramework.GUI.Gui.Instance.Windows["FPSWindow"].Hide();

            base.Init();
        }

        /// <summary>
        /// Places each prop of the level and spawns each enemy. Trees also get their physics
        /// geometry built after placement, and bosses go through SpawnBoss with the same position,
        /// scale and orientation as ordinary spawns.
        /// </summary>
        private void LoadLevel()
        {
            //Load the props, spawn the enemies
            foreach (PropInstanceInfo inst in level.Props)
            {
                StdObject obj = DungeonMaster.Instance.PlaceProp(inst.type, inst.pos, inst.scale);
                if (obj is GameFramework.Objects.Props.Tree)
                {
                    GameFramework.Objects.Props.Tree tree = (GameFramework.Objects.Props.Tree)obj;
                    tree.CreatePhysicsGeometry();
                }
            }
            foreach (EnemyInstanceInfo inst in level.Enemies)
            {
                if (inst.boss)
                    DungeonMaster.Instance.SpawnBoss(inst.type, inst.pos, inst.scale, inst.orientation);
                else
                    DungeonMaster.Instance.Spawn(inst.type, inst.pos, inst.scale, inst.orientation);
            }
        }

        private void SpawnPlayer(PlayerAgent p)
        {
            // Picks a uniformly random spawn point when the level lists any. With a null or empty
            // list it falls back to the single PlayerPos.
            if (level.SpawnPoints != null && level.SpawnPoints.Count > 0)
            {
                Random r = new Random();
                p.Position = level.SpawnPoints[r.Next(level.SpawnPoints.Count)];
            }
            else
                p.Position = level.PlayerPos;
        }

        /// <summary>
        /// Hooks the Controls and Quit buttons of each of the four per-player options windows the
        /// GUI script defined, skipping any window that is missing. Each call adds the handlers
        /// again, which is why this runs from the one-time part of Init.
        /// </summary>
        private void InitializeOptionsMenus()
        {
            // Player 1
            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("Player0/OptionsWindow"))
            {
                Window win = GameFramework.GUI.Gui.Instance.Windows["Player0/OptionsWindow"];
                Button button;
                button = (Button)win.Find("Player0/Options/ControlsButton");
                button.Actions += new GUI.Button.ButtonAction(ControlsAction);
                button = (Button)win.Find("Player0/Options/QuitButton");
                button.Actions += new GUI.Button.ButtonAction(ExitAction);
            }
            // Player 2
            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("Player1/OptionsWindow"))
            {
                Window win = GameFramework.GUI.Gui.Instance.Windows["Player1/OptionsWindow"];
                Button button;
                button = (Button)win.Find("Player1/Options/ControlsButton");
                button.Actions += new GUI.Button.ButtonAction(ControlsAction);
                button = (Button)win.Find("Player1/Options/QuitButton");
                button.Actions += new GUI.Button.ButtonAction(ExitAction);
            }
            // Player 3
            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("Player2/OptionsWindow"))
            {
                Window win = GameFramework.GUI.Gui.Instance.Windows["Player2/OptionsWindow"];
                Button button;
                button = (Button)win.Find("Player2/Options/ControlsButton");
                button.Actions += new GUI.Button.ButtonAction(ControlsAction);
                button = (Button)win.Find("Player2/Options/QuitButton");
                button.Actions += new GUI.Button.ButtonAction(ExitAction);
            }
            // Player 4
            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("Player3/OptionsWindow"))
            {
                Window win = GameFramework.GUI.Gui.Instance.Windows["Player3/OptionsWindow"];
                Button button;
                button = (Button)win.Find("Player3/Options/ControlsButton");
                button.Actions += new GUI.Button.ButtonAction(ControlsAction);
                button = (Button)win.Find("Player3/Options/QuitButton");
                button.Actions += new GUI.Button.ButtonAction(ExitAction);
            }
        }

        private void ControlsAction(object sender)
        {
            Button but = (Button)sender;
            // The player digit is the seventh character of the button name:
            // "Player2/Options/ControlsButton" gives Substring(6, 1) = "2". This depends on the
            // "PlayerN/" naming and handles single digits only.
            int index = int.Parse(but.Name.Substring(6, 1));
            // Only the current list changes here. The next DisplayOptions hides the other list
            // boxes and shows this one.
            CurrentLB[index] = (ListBox)GameFramework.GUI.Gui.Instance.Windows["Player" + index + "/OptionsWindow"].Find("Player" + index + "/Options/ControlsList");
        }

        private void ExitAction(object sender)
        {
            // Closes every player's menu first, so DisplayOptions hides the windows and gives
            // movement back before the state switches.
            for (int i = 0; i < InMenu.Length; ++i)
            {
                InMenu[i] = false;
                DisplayOptions(i);
            }
            GameStateMachine.Instance.SetState("MenuState");
        }

        /// <summary>
        /// Called before each viewport draws, which lets one shared GUI show different windows per
        /// viewport. Every per-player window is hidden, then only this viewport's windows are
        /// shown. Menu input for player i is also handled here, once per frame per viewport.
        /// </summary>
        void RenderWindow_BeforeViewportUpdate(object sender, ViewportUpdateEventArgs e)
        {
            // Check if this is a valid viewport
            int porti = int.Parse(e.Viewport.Camera.Name.Substring(9, e.Viewport.Camera.Name.Length - 9));

            // The index is the camera name after its first nine characters, "PlayerCam", so
            // "PlayerCam3" gives 3. Viewports of players who have not joined are left alone.
            if (porti < numplayers)
            {
                // On levels whose name contains "Sphere", the player gets a wallwalk movement made
                // once, with a speed cap of 1000, friction 2500 and acceleration 2500 + 1500 =
                // 4000. That movement is reselected on every viewport update.
                if (level.LevelName.Contains("Sphere"))
                {
                    if (!ObjectList.Instance.Players[porti].HasMovement("wallwalk"))
                    {
                        AgentMovement movement = new WallWalkMovement("wallwalk", ObjectList.Instance.Players[porti]);
                        movement.MaxSpeed = 1000;
                        movement.Friction = 2500;
                        movement.Acceleration = movement.Friction + 1500;
                        movement.AngularVelocity = -1.0f;
                        movement.Gravity = new Vector3(0, -4000, 0);
                        ObjectList.Instance.Players[porti].AddMovement(movement);
                    }

                    ObjectList.Instance.Players[porti].SetMovement("wallwalk");
                }
                // Hide previous windows
                if (Gui.Instance.Windows.ContainsKey("PlayerInfoWindow0"))
                    Gui.Instance.Windows["PlayerInfoWindow0"].Hide();
                if (Gui.Instance.Windows.ContainsKey("PlayerInfoWindow1"))
                    Gui.Instance.Windows["PlayerInfoWindow1"].Hide();
                if (Gui.Instance.Windows.ContainsKey("PlayerInfoWindow2"))
                    Gui.Instance.Windows["PlayerInfoWindow2"].Hide();
                if (Gui.Instance.Windows.ContainsKey("PlayerInfoWindow3"))
                    Gui.Instance.Windows["PlayerInfoWindow3"].Hide();
                if (Gui.Instance.Windows.ContainsKey("Player0/OptionsWindow"))
                    Gui.Instance.Windows["Player0/OptionsWindow"].Hide();
                if (Gui.Instance.Windows.ContainsKey("Player1/OptionsWindow"))
                    Gui.Instance.Windows["Player1/OptionsWindow"].Hide();
                if (Gui.Instance.Windows.ContainsKey("Player2/OptionsWindow"))
                    Gui.Instance.Windows["Player2/OptionsWindow"].Hide();
                if (Gui.Instance.Windows.ContainsKey("Player3/OptionsWindow"))
                    Gui.Instance.Windows["Player3/OptionsWindow"].Hide();

                // Menu processing
                if (InputHandler.Instance.ControlsArray[porti].NewPressed("Menu"))
                {
                    // Menu toggles this player's menu. Closing it drops CurrentLB, so the menu
                    // reopens on the options list.
                    InMenu[porti] = !InMenu[porti];
                    if (porti < ObjectList.Instance.Players.Count)
                        ObjectList.Instance.Players[porti].IgnoreMovement = InMenu[porti];
                    if (!InMenu[porti])
                        CurrentLB[porti] = null;
                }

                // DisplayOptions must run before ProcessOptionsEvents. It sets CurrentLB to the
                // options list when it is null, and the event code then dereferences it.
                DisplayOptions(porti);
                ProcessOptionsEvents(porti);
                // Quit has switched the state, whose Exit hid the HUD: the handler goes no further.
                if (GameStateMachine.Instance.Locked)
                    return;

                // Display GUI
                if (porti == 0)
                {
                    // Only this viewport's player info window is shown, after all four were hidden
                    // above. Viewports 1 to 3 also keep the FPS window off.
                    Gui.Instance.Windows["PlayerInfoWindow0"].Show();
                }
                else if (porti == 1)
                {
                    Gui.Instance.Windows["FPSWindow"].Hide();
                    Gui.Instance.Windows["PlayerInfoWindow1"].Show();
                }
                else if (porti == 2)
                {
                    Gui.Instance.Windows["FPSWindow"].Hide();
                    Gui.Instance.Windows["PlayerInfoWindow2"].Show();
                }
                else if (porti == 3)
                {
                    Gui.Instance.Windows["FPSWindow"].Hide();
                    Gui.Instance.Windows["PlayerInfoWindow3"].Show();
                }
            }
        }

        // Finds any combobox in the currently selected listbox item
        private void FindComboBox(int index)
        {
            // Reset first, so having no list, or a selected row without a combo box, leaves it
            // null. Only the first selected row and the first combo box in it are used.
            CurrentCB[index] = null;
            if (CurrentLB[index] != null)
            {
                foreach (Element e in CurrentLB[index].Children)
                {
                    if (e.Selected)
                    {
                        foreach (Element e2 in e.Children)
                            if (e2 is GameFramework.GUI.ComboBox)
                            {
                                CurrentCB[index] = (GameFramework.GUI.ComboBox)e2;
                                break;
                            }
                        break;
                    }
                }
            }
        }

        // Deal with input relevant to the options menu
        private void ProcessOptionsEvents(int index)
        {
            // Runs only while the menu is open. CurrentLB[index] is set here because
            // DisplayOptions, called just before, fills it whenever the options window exists.
            if (InMenu[index])
            {
                // Do menu processing
                FindComboBox(index);
                if (InputHandler.Instance.ControlsArray[index].NewPressed("Up"))
                {
                    int oldindex = CurrentLB[index].SelectedIndex;
                    CurrentLB[index].PreviousElement();
                    // The menu sound plays only when the selection actually moved, so Up on the
                    // first row is silent. Each sound gets a uniquely named channel.
                    if (oldindex != CurrentLB[index].SelectedIndex && AudioOptions.Instance.MenuSounds)
                        GameFramework.Sound.SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                }
                if (InputHandler.Instance.ControlsArray[index].NewPressed("Down"))
                {
                    int oldindex = CurrentLB[index].SelectedIndex;
                    CurrentLB[index].NextElement();
                    if (oldindex != CurrentLB[index].SelectedIndex && AudioOptions.Instance.MenuSounds)
                        GameFramework.Sound.SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                }
                // Select press and release are forwarded to the GUI as a Return key down and up,
                // keeping press and release paired.
                if (InputHandler.Instance.ControlsArray[index].NewPressed("Select"))
                {
                    // Pressing a button
                    KeyEventArgs key = new KeyEventArgs(KeyCodes.Return, 0);
                    GUI.Gui.Instance.SelectKeyDown(this, key);
                }
                if (InputHandler.Instance.ControlsArray[index].NewReleased("Select"))
                {
                    KeyEventArgs key = new KeyEventArgs(KeyCodes.Return, 0);
                    GUI.Gui.Instance.SelectKeyUp(this, key);
                }
                // MenuBack acts only inside the controls list, returning to the options list; in
                // the options list it does nothing.
                if (InputHandler.Instance.ControlsArray[index].NewPressed("MenuBack") && CurrentLB[index].Name.Contains("ControlsList"))
                {
                    CurrentLB[index] = (ListBox)GameFramework.GUI.Gui.Instance.Windows["Player" + index + "/OptionsWindow"].Find("Player" + index + "/Options/OptionsList");
                }

                if (CurrentCB[index] != null)
                {
                    if (InputHandler.Instance.ControlsArray[index].NewPressed("Left"))
                    {
                        int oldindex = CurrentCB[index].SelectedIndex;
                        CurrentCB[index].PreviousElement();
                        if (oldindex != CurrentCB[index].SelectedIndex && AudioOptions.Instance.MenuSounds)
                            GameFramework.Sound.SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                        // Combo boxes with "X" in their name drive InvertX and all others drive
                        // InvertY. The flag is true only when the new item reads "Yes"; Right
                        // below repeats this.
                        if (CurrentCB[index].Name.Contains("X"))
                            InputHandler.Instance.ControlsArray[index].InvertX = (CurrentCB[index].SelectedItem == "Yes");
                        else
                            InputHandler.Instance.ControlsArray[index].InvertY = (CurrentCB[index].SelectedItem == "Yes");
                    }
                    if (InputHandler.Instance.ControlsArray[index].NewPressed("Right"))
                    {
                        int oldindex = CurrentCB[index].SelectedIndex;
                        CurrentCB[index].NextElement();
                        if (oldindex != CurrentCB[index].SelectedIndex && AudioOptions.Instance.MenuSounds)
                            GameFramework.Sound.SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
                        if (CurrentCB[index].Name.Contains("X"))
                            InputHandler.Instance.ControlsArray[index].InvertX = (CurrentCB[index].SelectedItem == "Yes");
                        else
                            InputHandler.Instance.ControlsArray[index].InvertY = (CurrentCB[index].SelectedItem == "Yes");
                    }
                }
            }
        }

        private void DisplayOptions(int index)
        {
            // The window key is "PlayerN/OptionsWindow". A player whose window the script did not
            // define is skipped entirely, including the IgnoreMovement changes.
            string menunametoshow = "Player" + index + "/OptionsWindow";
            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey(menunametoshow))
            {
                if (InMenu[index])
                {
                    // Disable movement
                    if (index < ObjectList.Instance.Players.Count)
                        ObjectList.Instance.Players[index].IgnoreMovement = true;

                    // Display window
                    Viewport port = Global.RenderWindow.GetViewport(index);
                    Window menu = GameFramework.GUI.Gui.Instance.Windows[menunametoshow];
                    // The menu window takes the viewport's pixel size. All its ListBox children
                    // are then hidden, so only CurrentLB shows.
                    menu.Size = new Vector2(port.ActualWidth, port.ActualHeight);
                    menu.Show();

                    foreach (Element child in menu.Children)
                    {
                        if (child is ListBox)
                            child.Hide();
                    }

                    if (CurrentLB[index] == null)
                        CurrentLB[index] = (ListBox)menu.Find("Player" + index + "/Options/OptionsList");
                    // Centres the list in the menu: a 640 by 480 viewport and a 300 by 200 list
                    // put it at (170, 140).
                    CurrentLB[index].Location = new Vector2((menu.Size.x - CurrentLB[index].Size.x) / 2, (menu.Size.y - CurrentLB[index].Size.y) / 2);
                    CurrentLB[index].Show();

                    Window displaywin = GUI.Gui.Instance.Windows["Player" + index + "/Options/DisplayWindow"];
                    // The display window frames the list with 50 more pixels each way and is
                    // centred in the viewport; in the same example it is 350 by 250 at (145, 115).
                    displaywin.Size = CurrentLB[index].Size + new Vector2(50, 50);
                    displaywin.Location = new Vector2((port.ActualWidth - displaywin.Size.x) / 2, (port.ActualHeight - displaywin.Size.y) / 2);
                    displaywin.Show();
                }
                else
                {
                    if (index < ObjectList.Instance.Players.Count)
                        ObjectList.Instance.Players[index].IgnoreMovement = false;
                    GameFramework.GUI.Gui.Instance.Windows[menunametoshow].Hide();
                }
            }
        }

        /// <summary>
        /// Tops ObjectList up to four players through CreatePlayer.
        /// </summary>
        private void CreateAllPlayers()
        {
            while (ObjectList.Instance.Players.Count < 4)
            {
                CreatePlayer();
            }
        }

        /// <summary>
        /// Undoes the split screen. Viewport 0 goes back to the full window, viewports 1 to
        /// numplayers-1 are shrunk to zero and switched off, the handler is unhooked so the
        /// per-viewport window switching stops, and the HUD windows are hidden.
        /// </summary>
        public override void Exit()
        {
            GameFramework.GUI.Gui.Instance.Windows["DebugWindow"].Hide();
            ConsoleState cs = (ConsoleState)GameStateMachine.Instance.Find("ConsoleState");
            // Points the console state back at this state.
            cs.NextStateName = "MultiplayerState";

            // Removing with a new delegate works because delegates compare equal by target and
            // method.
            Global.RenderWindow.BeforeViewportUpdate -= new ViewportUpdateEventHandler(RenderWindow_BeforeViewportUpdate);

            Viewport port = Global.RenderWindow.GetViewport(0);
            port.SetDimensions(0, 0, 1, 1);

            for (int porti = 1; porti < numplayers; ++porti)
            {
                port = Global.RenderWindow.GetViewport(porti);
                port.SetDimensions(0, 0, 0, 0);
                port.IsUpdated = false;
                port.OverlaysEnabled = false;
            }

            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("PlayerInfoWindow0"))
                GameFramework.GUI.Gui.Instance.Windows["PlayerInfoWindow0"].Hide();
            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("PlayerInfoWindow1"))
                GameFramework.GUI.Gui.Instance.Windows["PlayerInfoWindow1"].Hide();
            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("PlayerInfoWindow2"))
                GameFramework.GUI.Gui.Instance.Windows["PlayerInfoWindow2"].Hide();
            if (GameFramework.GUI.Gui.Instance.Windows.ContainsKey("PlayerInfoWindow3"))
                GameFramework.GUI.Gui.Instance.Windows["PlayerInfoWindow3"].Hide();

            base.Exit();
        }

        public void WriteDebugLine(string str)
        {
            Window win = GUI.Gui.Instance.Windows["DebugWindow"];
            Label lastline = (Label)win.Find("Debug/LastLine");
            ListBox debugbox = (ListBox)win.Find("DebugBox");
            // Scrolls the debug list box by one row. Each row but the last takes the text of the
            // row after it, dropping row 0's text, and the new line goes to the Debug/LastLine
            // label.
            for (int i = 0; i < debugbox.Children.Count - 1; ++i)
            {
                debugbox.Children[i].Text = debugbox.Children[i + 1].Text;
            }
            lastline.Text = str;
        }

        public void NotifyPlayerDeath(PlayerAgent p)
        {
            // On death the same agent is moved to a spawn point and refilled to HPMax rather than
            // recreated.
            SpawnPlayer(p);
            p.HP = p.HPMax;
        }
        public void NotifyPlayerWin(PlayerAgent p)
        {
            // Passes the winner's index to MultWinState before switching to it.
            MultWinState winstate = (MultWinState)GameStateMachine.Instance.Find("MultWinState");
            winstate.WinPlayer = p.Index;
            GameStateMachine.Instance.SetState("MultWinState");
        }

        private void CheckForNewPlayer()
        {
            // At most one join is taken per frame, for slot numplayers, and only while there are
            // fewer than four players and that slot has a controls object.
            if (numplayers < 4)
            {
                if (InputHandler.Instance.ControlsArray[numplayers] != null)
                {
                    if (InputHandler.Instance.ControlsArray[numplayers].NewPressed("EnterGame"))
                    {
                        WriteDebugLine("Player " + (numplayers + 1) + " joined the game");
                        Camera newcam;
                        try
                        {
                            // CreateCamera throws if the name already exists, as after an earlier
                            // entry, so the camera is fetched instead. Its position, target and
                            // near plane are reset either way.
                            newcam = Global.Mgr.CreateCamera("PlayerCam" + numplayers);
                        }
                        catch
                        {
                            newcam = Global.Mgr.GetCamera("PlayerCam" + numplayers);
                        }
                        newcam.Position = new Vector3(0, 0, 500);
                        newcam.LookAt(new Vector3(0, 0, -300));

                        newcam.Near = 5;

                        Viewport newport;
                        // Going from 1 to 2 players reuses the existing second viewport, which
                        // the lobby made with this camera and switched off, switches it back on,
                        // starting it at zero width on the right edge, and slides both viewports
                        // toward a vertical half split.
                        if (numplayers == 1)
                        {
                            newport = Global.RenderWindow.GetViewport(numplayers);
                            newport.SetDimensions(1, 0, 0, 1);
                            newport.IsUpdated = true;
                            newport.OverlaysEnabled = true;

                            InitEffect(0, new Vector4(0, 0, 1, 1), new Vector4(0, 0, 0.5f, 1));
                            InitEffect(1, new Vector4(1, 0, 0, 1), new Vector4(0.5f, 0, 0.5f, 1));
                        }
                        else if (numplayers == 2)
                        {
                            // Third player. A new viewport starts at zero height along the bottom
                            // edge and grows to the bottom half at full width, while the top two
                            // shrink to top quarters. Each Vector4 holds (left, top, width,
                            // height).
                            newport = Global.RenderWindow.AddViewport(newcam, 0, 1, 1, 0, 2);

                            InitEffect(0, new Vector4(0, 0, 0.5f, 1), new Vector4(0, 0, 0.5f, 0.5f));
                            InitEffect(1, new Vector4(0.5f, 0, 0.5f, 1), new Vector4(0.5f, 0, 0.5f, 0.5f));
                            InitEffect(2, new Vector4(0, 1, 1, 0), new Vector4(0, 0.5f, 1, 0.5f));
                        }
                        else if (numplayers == 3)
                        {
                            // The fourth player takes the bottom right quarter, and viewport 2
                            // shrinks from the full bottom width to the bottom left quarter. The
                            // top two keep their quarters, but their effects restart with the rest.
                            newport = Global.RenderWindow.AddViewport(newcam, 1, 0.5f, 0, 0.5f, 3);

                            InitEffect(0, new Vector4(0, 0, 0.5f, 0.5f), new Vector4(0, 0, 0.5f, 0.5f));
                            InitEffect(1, new Vector4(0.5f, 0, 0.5f, 0.5f), new Vector4(0.5f, 0, 0.5f, 0.5f));
                            InitEffect(2, new Vector4(0, 0.5f, 1, 0.5f), new Vector4(0, 0.5f, 0.5f, 0.5f));
                            InitEffect(3, new Vector4(1, 0.5f, 0, 0.5f), new Vector4(0.5f, 0.5f, 0.5f, 0.5f));
                        }

                        // The player is created before the count goes up. UpdateEffects starts
                        // driving the new viewport on the next Update, because effects run before
                        // this join check.
                        CreatePlayer();
                        numplayers++;
                    }
                }
            }
        }

        private void CreatePlayer()
        {
            // SetUpPlayer replaces this start position at once through SpawnPlayer.
            SetUpPlayer(new PlayerAgent(new Vector3(9000, 12500, 9000), Vector3.Zero, Quaternion.Identity));
        }

        /// <summary>
        /// Spawns a player, new or left from an earlier game, with the multiplayer movement and
        /// weapons.
        /// </summary>
        private void SetUpPlayer(PlayerAgent player)
        {
            SpawnPlayer(player);
            // A body made before is left where it stands: the next ones are made at the spawn.
            player.ResetPhysics();
            player.HP = player.HPMax;
            player.InMultiplayer = true;
            player.SetMovement("wallwalk");
            player.ClearWeapons();
            // Named uniquely, as DungeonMaster names a player's rock: a player keeps the buttons of
            // the weapons it held, and a second button of the same name can't be made.
            string rock = Global.GetUniqueName();
            player.AddWeapon(new RockWeapon(rock, player));
            player.AddWeapon(new TerrainWeapon(Global.GetUniqueName(), player));
            player.EquipWeapon(rock);
        }

        /// <summary>
        /// Switches every active viewport on and sizes it for the player count. One player fills
        /// the window, two split left and right, three get two top quarters and a full-width bottom
        /// half, and four get quarters. Arguments are (left, top, width, height) as fractions of
        /// the window.
        /// </summary>
        private void SetupExistingViewports()
        {
            Viewport port;

            for (int porti = 0; porti < numplayers; ++porti)
            {
                port = Global.RenderWindow.GetViewport(porti);
                port.IsUpdated = true;
                port.OverlaysEnabled = true;
                if (porti == 0)
                {
                    if (numplayers == 1)
                    {
                        port.SetDimensions(0, 0, 1, 1);
                    }
                    else if (numplayers == 2)
                    {
                        port.SetDimensions(0, 0, 0.5f, 1);
                    }
                    else
                    {
                        port.SetDimensions(0, 0, 0.5f, 0.5f);
                    }
                }
                else if (porti == 1)
                {
                    if (numplayers == 2)
                    {
                        port.SetDimensions(0.5f, 0, 0.5f, 1);
                    }
                    else
                    {
                        port.SetDimensions(0.5f, 0, 0.5f, 0.5f);
                    }
                }
                else if (porti == 2)
                {
                    if (numplayers == 3)
                    {
                        port.SetDimensions(0, 0.5f, 1, 0.5f);
                    }
                    else
                    {
                        port.SetDimensions(0, 0.5f, 0.5f, 0.5f);
                    }
                }
                else
                {
                    // Only the fourth viewport reaches here, and only with four players.
                    port.SetDimensions(0.5f, 0.5f, 0.5f, 0.5f);
                }
            }
        }

        private void InitEffect(int effectnumber, Vector4 olddim, Vector4 newdim)
        {
            // Viewport 2, for instance, uses effect 4 for (left, top) and effect 5 for (width,
            // height).
            int effindex = effectnumber * 2;
            int effindex2 = effectnumber * 2 + 1;
            effects[effindex].Start = new Vector2(olddim.x, olddim.y);
            effects[effindex].End = new Vector2(newdim.x, newdim.y);
            effects[effindex].Duration = 0.5f;
            effects[effindex2].Start = new Vector2(olddim.z, olddim.w);
            effects[effindex2].End = new Vector2(newdim.z, newdim.w);
            effects[effindex2].Duration = 0.5f;
            // Sets the flag so UpdateEffects starts applying these effects to the viewports.
            intransition = true;
        }

        private void UpdateEffects(float timesincelast)
        {
            if (intransition)
            {
                // Each active viewport takes the lerped (left, top) and (width, height) every
                // frame. Its camera aspect is reset to the viewport's pixel ratio so the picture
                // keeps its proportions while it resizes.
                for (int porti = 0; porti < numplayers; ++porti)
                {
                    int effindex = 2 * porti;
                    int effindex2 = 2 * porti + 1;

                    effects[effindex].Update(timesincelast);
                    effects[effindex2].Update(timesincelast);

                    // The flag drops on the update where a viewport's position effect reports
                    // Progress 1. All effects of a join are started in the same call with the same
                    // 0.5 duration.
                    if (effects[effindex].Progress == 1)
                        intransition = false;

                    Viewport port = Global.RenderWindow.GetViewport(porti);
                    port.SetDimensions(effects[effindex].Current.x, effects[effindex].Current.y, effects[effindex2].Current.x, effects[effindex2].Current.y);

                    port.Camera.AspectRatio = (float)port.ActualWidth / (float)port.ActualHeight;
                }
            }
        }

        /// <summary>
        /// Reads Players[0] directly near the end and in the rock test, so at least one player must
        /// exist. With numplayers at its default of 1, Init makes one.
        /// </summary>
        public override void Update(float timesincelast)
        {
            base.Update(timesincelast);
            GameFramework.Sound.SoundManager.Instance.Update();
            Global.Terrain.Update();

            // Update effects
            UpdateEffects(timesincelast);

            // Check for new players
            CheckForNewPlayer();

            // Toggle noclip, once: setting it again stops the player
            if (ObjectList.Instance.Players.Count > 0)
            {
                if ((bool)ScriptManager.Instance.Variables["noclipvar"] && ObjectList.Instance.Players[0].Movement.Name != "noclip")
                    ObjectList.Instance.Players[0].SetMovement("noclip");
            }

            Global.timeSinceStart += timesincelast;

            // Handle Queued asynchronous update


            AsyncUpdate.AsyncUpdateManager.Instance.AsyncUpdateBegin(timesincelast);

            // Handle Input (high priority)
            InputHandler.Instance.Update(new string[] { "PlayerMovementContext", "MenuContext" });
            ObjectList.Instance.Update(timesincelast);
            // Rock count for the physics test, used both to build the arrays and to sync them.
            int numrocks = 20;

           

            // Handle low priority ops in idle time
            AsyncUpdate.AsyncUpdateManager.Instance.AsyncUpdateEnd();

            // Test shooting physics objects
            if (GameFramework.Input.InputHandler.Instance.Controls.NewPressed("CreatePhysObject")
                && physobj == null)
            {
                // Initialize a rock entity to show up as the object
                physobj = new Entity[numrocks];
                physnode = new SceneNode[numrocks];
                physbody = new RigidBody[numrocks];

                for (int i = 0; i < numrocks; i++)
                {
                    // Initialize assets
                    physobj[i] = Global.Mgr.CreateEntity("PhysicsObject" + i.ToString(), "rock.mesh");
                    physnode[i] = Global.Mgr.RootSceneNode.CreateChildSceneNode("PhysicsObjectNode" + i.ToString());
                    physnode[i].AttachObject(physobj[i]);
                    physnode[i].Visible = true;
                    physnode[i].ShowBoundingBox = true;

                    // and set an intial position and orientation
                    Vector3 pos = ObjectList.Instance.Players[0].Position + ObjectList.Instance.Players[0].Orientation.XAxis * (i * 100) + new Vector3(0, 300, 0);
                    // Rock i starts i times 100 units along player 0's X axis and 300 units up, so
                    // rock 5 is 500 units out. All rocks are tilted by pi/8 about X.
                    Quaternion orientation = Quaternion.FromAngleAxis((float)Math.PI / 8, Vector3.UnitX);

                    // Initialize a physics body for it
                    CollisionShape shape = new SphereShape(System.Math.Max(physobj[i].BoundingBox.Maximum.Length, physobj[i].BoundingBox.Minimum.Length));
                    // The sphere radius is the longer of the distances from the origin to the
                    // bounding box's max and min corners, and the mass is 1.
                    physbody[i] = GameFramework.Physics.PhysicsManager.Instance.CreateRigidBody((float)1.0, pos, orientation, shape);
                }
            }

            // Holding Freeze pauses the physics step; the rock nodes below still copy the
            // unchanged body poses.
            if (!GameFramework.Input.InputHandler.Instance.Controls.Pressed("Freeze"))
            {
                // Update the physics systems
                GameFramework.Physics.PhysicsManager.Instance.Update(timesincelast);
            }
            // Update the scene graph for the physics object
            if (physnode != null)
            {
                // Copies each rock body's pose to its scene node after the step, so the meshes
                // follow the simulation.
                for (int i = 0; i < numrocks; i++)
                {
                    physnode[i].Position = physbody[i].Position;
                    physnode[i].Orientation = physbody[i].Orientation;
                }
            }

            // Check for state change
            if (GameFramework.Input.InputHandler.Instance.Controls.NewPressed("ConsoleButton"))
            {
                GameStateMachine.Instance.SetState("ConsoleState");
            }

            fpslabel.Text = ((int)Root.Instance.CurrentFPS).ToString();
            // The debug window gets player 0's position every frame, so one line scrolls in per
            // Update.
            WriteDebugLine(ObjectList.Instance.Players[0].Position.ToString());
        }
    }
}
