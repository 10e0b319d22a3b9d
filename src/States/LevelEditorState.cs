using System.Linq;
using Axiom.Math;
using GameFramework.AsyncUpdate;
using GameFramework.DungeonMasterMachine;
using GameFramework.GUI;
using GameFramework.Input;
using GameFramework.Objects;
using GameFramework.Objects.Agents;
using GameFramework.Objects.Weapons;
using GameFramework.Physics;
using GameFramework.Script;
using GameFramework.Sound;

namespace GameFramework.States
{
    /// <summary>
    /// The level editor. A session started from the menu shapes level 1's terrain with a flying
    /// LevelEditorAgent and its tools; Menu saves what was made as the level UserDefinedLevel (its
    /// terrain file and an entry in Levels.xml) and returns to the menu, whose Resume comes back to
    /// the same session.
    /// </summary>
    class LevelEditorState : GameState
    {
        private const string LevelName = "UserDefinedLevel";
        private const string TerrainFile = "UserDefinedLevel.vox";

        private LevelEditorAgent editor;

        public LevelEditorState(string name) : base(name) { }

        public override void Init()
        {
            // Any other game in progress gives way to a new session; an editor session in progress
            // is resumed as it was left.
            if (Global.CurrentGameState != Global.NewGameState.LevelEditor)
            {
                DungeonMaster.Instance.ClearLevel();
                LevelInfoItem first = LevelInfo.Instance.Items[1];
                DungeonMaster.Instance.LoadTerrain(first.TerrainFile, first.WaterLevel);
                Global.Terrain.Attach();
                DungeonMaster.Instance.SetupEnvironment();

                // The agent, its toolbar and its tools outlive ClearLevel, so they are made once
                // and a later session moves the agent back to the start.
                if (!initialized)
                {
                    editor = new LevelEditorAgent(first.PlayerPos, Vector3.Zero, Quaternion.Identity);
                    editor.AddWeapon(new PropPlacer("PropPlacer", editor));
                    editor.AddWeapon(new TerrainWeapon("TerrainWeapon", editor));
                    editor.AddWeapon(new TerrainPainterWeapon("TerrainPainterWeapon", editor));
                    editor.AddWeapon(new TreePlacer("TreePlacer", editor));
                    editor.AddWeapon(new PathfindWeapon("PathfindWeapon", editor));
                    editor.EquipWeapon("PropPlacer");
                }
                editor.Position = first.PlayerPos;
                editor.Velocity = Vector3.Zero;
                Global.CurrentGameState = Global.NewGameState.LevelEditor;
            }

            // Exit puts the agent and its tool to sleep, so they don't act in other states; the
            // players of a game left behind sleep while the editor runs, as they read the same
            // controls.
            editor.Wake();
            editor.Weapon.Equip();
            foreach (PlayerAgent player in ObjectList.Instance.Players)
            {
                player.Sleep();
            }

            Global.RenderWindow.GetViewport(0).Camera = editor.Camera;
            Gui.Instance.Windows["LevelEditorInfoWindow"].Show();
            base.Init();
        }

        public override void Exit()
        {
            Gui.Instance.Windows["LevelEditorInfoWindow"].Hide();
            // Shown by the PropPlacer while it is equipped.
            Gui.Instance.Windows["PropPlacerWindow"].Hide();
            editor.Weapon.Sleep();
            editor.Sleep();
            foreach (PlayerAgent player in ObjectList.Instance.Players)
            {
                player.Wake();
            }
            Global.RenderWindow.GetViewport(0).Camera = Global.Cam;
            base.Exit();
        }

        /// <summary>
        /// Writes the terrain to its own file and the level to Levels.xml, replacing the level saved
        /// before under the same name and keeping its number.
        /// </summary>
        private void SaveLevel()
        {
            Global.Terrain.VoxelMap.Save(TerrainFile);

            int number;
            if (LevelInfo.Instance.ItemNames.ContainsKey(LevelName))
            {
                number = LevelInfo.Instance.ItemNames[LevelName].Level;
                LevelInfo.Instance.Items.Remove(number);
                LevelInfo.Instance.ItemNames.Remove(LevelName);
            }
            else
            {
                number = LevelInfo.Instance.Items.Keys.Max() + 1;
            }

            LevelInfoItem level = new LevelInfoItem(number, LevelName);
            level.TerrainFile = TerrainFile;
            level.WaterLevel = (int)Global.WaterHeight;
            level.PlayerPos = editor.Position;

            // Only props and enemies made from Props.xml and Enemies.xml (and the TreePlacer's
            // trees, named by type) carry a type name; the rest (the path-finding test beetles)
            // can't be rebuilt from a level file and are left out.
            foreach (StdObject obj in ObjectList.Instance.Objects)
            {
                if (obj is Prop && ((Prop)obj).PropTypeName != "")
                {
                    PropInstanceInfo prop = new PropInstanceInfo();
                    prop.type = ((Prop)obj).PropTypeName;
                    prop.pos = obj.Position;
                    prop.scale = obj.Scale;
                    prop.orientation = obj.Orientation;
                    level.Props.Add(prop);

                    if (prop.type.Contains("Spawn"))
                    {
                        level.SpawnPoints.Add(obj.Position);
                    }
                }
                else if (obj is AIAgent && ((AIAgent)obj).AgentTypeName != "")
                {
                    EnemyInstanceInfo enemy = new EnemyInstanceInfo();
                    enemy.type = ((AIAgent)obj).AgentTypeName;
                    enemy.pos = obj.Position;
                    enemy.scale = obj.Scale;
                    enemy.orientation = obj.Orientation;
                    level.Enemies.Add(enemy);
                }
            }

            LevelInfo.Instance.AddLevel(level);
            ScriptManager.Instance.Generate(LevelInfo.Instance, "Levels.xml");
        }

        public override void Update(float timesincelast)
        {
            base.Update(timesincelast);

            Global.timeSinceStart += timesincelast;

            SoundManager.Instance.Update();
            Global.Terrain.Update();

            // The PropPlacer steps through its list with Up and Down, which are menu bindings.
            AsyncUpdateManager.Instance.AsyncUpdateBegin(timesincelast);
            InputHandler.Instance.Update("PlayerMovementContext", "MenuContext");
            ObjectList.Instance.Update(timesincelast);
            AsyncUpdateManager.Instance.AsyncUpdateEnd();
            PhysicsManager.Instance.Update(timesincelast);

            if (InputHandler.Instance.Controls.NewPressed("Menu"))
            {
                SaveLevel();
                GameStateMachine.Instance.SetState("MenuState");
            }
        }
    }
}
