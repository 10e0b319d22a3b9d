/*
 * Builds and runs the game world's levels from the parsed script data. LoadLevel checks that the
 * level number exists in LevelInfo, switches the music and calls GenerateLevel. GenerateLevel
 * clears the old level, loads terrain and water, places props, spawns enemies and then reuses or
 * creates the player. Bosses are spawned with YouWin registered as their death event, so killing a
 * boss either advances the level or, on level 3, switches to the win state. The first instance
 * becomes the shared Instance and is the only one that parses the scripts.
 */
using System;

using GameFramework.Graphics;
using GameFramework.DungeonMasterMachine;
using GameFramework.Pathfinding;
using GameFramework.Movement;

using GameFramework.Objects;
using GameFramework.Objects.Agents;
using GameFramework.Objects.Weapons;
using GameFramework.Objects.Props;

using GameFramework.Script;

using Axiom.Core;
using Axiom.Graphics;
using Axiom.Math;

namespace GameFramework
{
    /// <summary>
    /// Singleton DungeonMaster
    /// Controls world state
    /// </summary>
    internal class DungeonMaster
    {
        private static DungeonMaster instance;
        public static DungeonMaster Instance { get { return instance; } }

        private int _level = 1;
        public int Level { get { return _level; } }

        internal DungeonMaster()
        {
            // Only the first constructed instance becomes the singleton and runs Initialize, so
            // later instances never parse the scripts again.
            if (instance == null)
            {
                instance = this;

                Initialize();                
            }
        }

        private void Initialize()
        {
            ScriptManager.Instance.Parse("Props.xml");
            ScriptManager.Instance.Parse("Enemies.xml");
            ScriptManager.Instance.Parse("Levels.xml");
        }


        public void Foo()
        {
        }

        /// <summary>
        /// Skip to the next level
        /// </summary>
        /// <returns>true if the level is valid.</returns>
        public bool AdvanceLevel()
        {
            // Fails without changing anything when the next number has no LevelInfo entry, so on
            // the last defined level this returns false.
            return LoadLevel(_level + 1);
        }

        /// <summary>
        /// Jump to the given level
        /// </summary>
        /// <param name="lvl">the number of the level to skip to</param>
        /// <returns>true if the level is valid.</returns>
        public bool LoadLevel(int lvl)
        {
            // An unknown level returns false with _level untouched.
            if (LevelInfo.Instance.Items.ContainsKey(lvl))
            {
                _level = lvl;
                // The three tracks take turns: "mod0" for level 1, "mod1" for 2, "mod2" for 3,
                // "mod0" again for 4.
                Sound.SoundManager.Instance.SetMusic("mod" + ((_level - 1) % 3));

                // _level is set before GenerateLevel, which reads every level setting through
                // LevelInfo.Instance.Items[_level].
                GenerateLevel();

               return true;
            }
           
            return false;
        }

        /// <summary>
        /// Builds the current dungeon level
        /// </summary>
        public void GenerateLevel()
        {
            //Clear everything
            ClearLevel();

            //Get terrain for current level
            string terrainFile = LevelInfo.Instance.Items[_level].TerrainFile;
            int waterLevel = LevelInfo.Instance.Items[_level].WaterLevel;
            LoadTerrain(terrainFile, waterLevel);

            //Place props
            foreach (PropInstanceInfo info in LevelInfo.Instance.Items[_level].Props)
            {
                StdObject prop;
                // A zero scale marks a prop with no scale of its own, so the two-argument overload
                // keeps its default size.
                if (info.scale == Vector3.Zero)
                {
                    prop = PlaceProp(info.type, info.pos);
                }
                else
                {
                    prop = PlaceProp(info.type, info.pos, info.scale);
                }

                // Tree physics geometry is built only after PlaceProp has set the tree's position
                // and scale.
                if (prop is Tree)
                {
                    ((Tree)prop).CreatePhysicsGeometry();
                }
            }

            //Spawn enemies

            foreach (EnemyInstanceInfo info in LevelInfo.Instance.Items[_level].Enemies)
            {
                StdObject enemy = null;
                // Bosses go through SpawnBoss so that their death calls YouWin; ordinary enemies
                // do not.
                if (info.boss)
                {
                    enemy = SpawnBoss(info.type, info.pos);
                }
                else
                {
                    enemy = Spawn(info.type, info.pos);
                }
                ((AIAgent)enemy).Gift = info.gift;
                enemy.Orientation = info.orientation;
            }

            

            //Load player 
            Vector3 playerPosition = Vector3.Zero;

            playerPosition = LevelInfo.Instance.Items[_level].PlayerPos;
  
            PlayerAgent player;
            // An existing player is reset in place rather than recreated, so it keeps its weapons,
            // which ClearLevel also leaves alone.
            if (ObjectList.Instance.Players.Count > 0)
            {
                player = ObjectList.Instance.Players[0];
                // Movement is switched off before the velocity, position and physics are reset,
                // and turned back on only at the end.
                player.SetMovement("none");
                player.Velocity = Vector3.Zero;

                player.Position = playerPosition;
                player.ResetPhysics();

                // HP is restored to 100 only for a dead player; a living player keeps its current
                // HP across levels.
                if (player.HP <= 0)
                    player.HP = 100;
                player.IsDead = false;

                player.Orientation = Quaternion.Identity;
                // The walk movement's target direction is zeroed so the player does not keep
                // walking in the direction held on the previous level.
                player.SetMovement("walk");
                ((WalkMovement)player.Movement).TargetDirection = Vector3.Zero;
            }
            else
            {
                // A new player gets a RockWeapon registered under a unique name, and that same
                // name is used to equip it.
                player = AddPlayer(playerPosition);
                string name = Global.GetUniqueName();
                player.AddWeapon(new RockWeapon(name, player));
                player.EquipWeapon(name);
            }

            //change viewports
            for (int i = 1; i < Global.RenderWindow.NumViewports; i++)
            {
                // The loop starts at 1, so viewport 0 stays as it is while each other viewport is
                // frozen, resized and has its overlays turned off.
                Viewport vport = Global.RenderWindow.GetViewport(i);
                vport.IsUpdated = false;
                vport.SetDimensions(.99f, .99f, 0, 0);
                vport.OverlaysEnabled = false;
            }

        }

        /// <summary>
        /// Deletes all non-player objects
        /// </summary>
        public void ClearLevel()
        {
            //Clear level state

            //delete all non-player objects
            foreach (StdObject obj in ObjectList.Instance.Objects)
            {
                // Players, level editor agents and weapons survive the clear; every other object
                // is deleted.
                if (!(obj is PlayerAgent || obj is LevelEditorAgent || obj is Weapon))
                {
                    obj.Delete();
                }
            }

            //Empty pathing table
            PathMachine.Instance.ClearPenaltyRegions();
        }

        /// <summary>
        /// Defines the lighting environment
        /// </summary>
        public void SetupEnvironment()
        {
            // Ambient light is full white, so scene brightness is left to the shaders and the one
            // directional light below.
            Global.Mgr = Global.GameRoot.SceneManagers.GetSceneManager(SceneType.Generic);
            Global.Mgr.AmbientLight = new ColorEx(1, 1, 1); //Full lighting, shaders decide what goes where

            //Directional lighting
            Light l;
            // CreateLight fails when "Light1" already exists, so on a later call the existing
            // light is fetched and reconfigured instead.
            try
            {
                l = Global.Mgr.CreateLight("Light1");
            }
            catch
            {
                l = Global.Mgr.GetLight("Light1");
            }
            l.Type = LightType.Directional;
            l.Direction = new Vector3(0, -1, 0);
            l.Position = new Vector3(100, 500, 100);
            l.Diffuse = new ColorEx(.7f, .7f, .7f);
            l.Specular = new ColorEx(1, 1, 1);

        }

        #region Placement
        /// <summary>
        /// Loads and places the terrain
        /// </summary>
        public void LoadTerrain(string terrainFile, float waterHeight)
        {
            // A null terrain file skips all terrain and water setup, so the previous terrain and
            // water height stay in place.
            if (terrainFile == null)
                return;

            //Create terrain

            VoxelMap map = new VoxelMap();
            map.Load(terrainFile);
            map.FormShadowMap();

            Vector3 worldSize = new Vector3(20000, 20000, 20000);
            // The map is loaded and its shadow map formed before the world data is set on it.
            map.TrackUpdates = true;
            map.SetWorldData(worldSize, new Vector3());


            // The first call creates the terrain renderer; later calls detach it, reload it from
            // the new voxel map and attach it again, so a single Terrain3d is reused across
            // levels.
            if (Global.Terrain == null)
            {
                Global.Terrain = new Terrain3d(Global.Mgr, Global.Cam, map,
                    8, 5, "bricks.jpg", worldSize, new Vector3(), 5);
            }
            else
            {
                Global.Terrain.Detach();
                Global.Terrain.UpdateAllFromVoxMap(map);
                Global.Terrain.Attach();
            }
            Global.Terrain.VoxelMap = map;
            Global.WaterHeight = waterHeight;

            // A new water plane is created on each terrain load, at the level's water height.
            new Water(MaterialManager.Instance.GetByName("NinjasRInvisible")
                    , new Vector2(200000, 200000), new Vector3(0, Global.WaterHeight, 0));
        }

        /// <summary>
        /// Spawns a particular creature into the world
        /// </summary>
        /// <param name="type">Specifies the creature type</param>
        /// <param name="pos">Initial position of the creature</param>
        /// <param name="scale">Scales the default size of the creature</param>
        public StdObject Spawn(string type, Vector3 pos, Vector3 scale)
        {
            // Overloads chain: the position-only overload creates the object, and each wider
            // overload then adds scale and then orientation.
            StdObject obj = Spawn(type, pos);
            obj.Scale = scale;

            return obj;
        }

        public StdObject Spawn(string type, Vector3 pos, Vector3 scale, Quaternion orientation)
        {
            StdObject obj = Spawn(type, pos, scale);
            obj.Orientation = orientation;

            return obj;
        }


       
        public StdObject Spawn(string type, Vector3 pos)
        {
            if (type == null)
                return null;

            // The enemy type name selects its script element in EnemyInfo, and ScriptManager
            // builds the object from it.
            ScriptToken scriptToken = EnemyInfo.Instance.Items[type].Element;
            StdObject obj = (StdObject)ScriptManager.Instance.CreateElement(scriptToken);
            obj.Position = pos;

            ((Agent)obj).AgentTypeName = type;

            return obj;
        }

        public StdObject SpawnBoss(string type, Vector3 pos, Vector3 scale)
        {
            StdObject obj = SpawnBoss(type, pos);
            obj.Scale = scale;

            return obj;
        }

        public StdObject SpawnBoss(string type, Vector3 pos, Vector3 scale, Quaternion orientation)
        {
            StdObject obj = SpawnBoss(type, pos, scale);
            obj.Orientation = orientation;

            return obj;
        }

        //callback for boss's victory
        public StdObject SpawnBoss(string type, Vector3 pos)
        {
            if (type == null)
                return null;

            StdObject obj = Spawn(type, pos);

            // Registers YouWin to run when this enemy dies.
            if (obj != null)
                obj.RegisterDeathEvent(new OnDeathEvent(YouWin));

            return obj;
        }

        #region Props
        public StdObject PlaceProp(string type, Vector3 pos, Vector3 scale)
        {
            StdObject obj = PlaceProp(type, pos);

            // Scale is applied only if the prop was created, so a null type gives null here as
            // well.
            if (obj != null)
                obj.Scale = scale;

            return obj;
        }

        

        public StdObject PlaceProp(string type, Vector3 pos)
        {
            if (type == null)
                return null;

            // Prop types are looked up in PropInfo, a separate table from the enemy types in
            // EnemyInfo.
            ScriptToken scriptToken = PropInfo.Instance.Items[type].Element;
            StdObject obj = (StdObject)ScriptManager.Instance.CreateElement(scriptToken);
            obj.Position = pos;

            ((Prop)obj).PropTypeName = type;

            return obj;
        }

        #endregion

        public PlayerAgent AddPlayer(Vector3 pos)
        {
            // A new player starts with zero velocity and the identity orientation.
            return new PlayerAgent(pos, Vector3.Zero, Quaternion.Identity);
        }
        #endregion

        public void YouWin()
        {
            // Killing a boss on level 3 switches to "YouWinState"; on any other level it loads the
            // next level, whose false result for a missing level is ignored.
            if (_level == 3)
            {
                States.GameStateMachine.Instance.SetState("YouWinState");
                return;
            }
            AdvanceLevel();
        }


    }
}
