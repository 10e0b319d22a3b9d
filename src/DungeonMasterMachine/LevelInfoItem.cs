/*
 * Holds one level's description (level number and name, terrain file, water level, screenshot
 * path, player start, spawn points, enemies and props) and converts it to and from a tree of
 * script tokens. Parse walks a token's children and fills the fields and lists from the names it
 * recognises. It marks each token it consumes as Processed and then hands the same token to the
 * base class. Generate builds the reverse tree under a token named after the class's full type
 * name, using the child names and layout that Parse looks for.
 */
using System;
using System.Collections.Generic;
using Axiom.Math;

namespace GameFramework.DungeonMasterMachine
{
    /// <summary>
    /// Script element for a single level; the level number and name can only be set through the
    /// second constructor or through Parse, because their properties have no setters.
    /// </summary>
    class LevelInfoItem : GameFramework.Script.ScriptElement
    {
        /// <summary>
        /// Stays 1 when neither the constructor nor a Level token supplies a number.
        /// </summary>
        private int _level = 1;
        private string _terrain;
        private int _waterLevel;
        private string _levelname;
        /// <summary>
        /// Stays at the origin unless a Player token contains a Pos child.
        /// </summary>
        private Vector3 _playerPos = Vector3.Zero;
        /// <summary>
        /// These three lists are created once and only appended to, so calling Parse on an instance
        /// that already holds data adds to the existing entries rather than replacing them.
        /// </summary>
        private List<PropInstanceInfo> _props = new List<PropInstanceInfo>();
        private List<EnemyInstanceInfo> _enemies = new List<EnemyInstanceInfo>();
        private List<Vector3> _spawnpoints = new List<Vector3>();
        /// <summary>
        /// Used when no LevelScreenshotName token is present; Generate always writes this value
        /// out.
        /// </summary>
        private string _levelscreenshotname = "Screenshots/UserDefinedLevel";

        public int Level
        {
            get { return _level; }
        }
        public string LevelName
        {
            get { return _levelname; }
        }
        public string TerrainFile   //Fichier du niveau
        {
            get { return _terrain; }
            set { _terrain = value; }
        }
        public string LevelScreenshotName
        {
            get { return _levelscreenshotname; }
            set { _levelscreenshotname = value; }
        }
        public int WaterLevel   //Niveau de l'eau
        {
            get { return _waterLevel; }
            set { _waterLevel = value; }
        }
        public Vector3 PlayerPos    //Position du joueur
        {
            get { return _playerPos; }
            set { _playerPos = value; }
        }
        /// <summary>
        /// Returns the live list, not a copy, so entries a caller adds or removes are what Generate
        /// later writes.
        /// </summary>
        public List<EnemyInstanceInfo> Enemies
        {
            get { return _enemies; }
        }
        public List<PropInstanceInfo> Props
        {
            get { return _props; }
        }
        public List<Vector3> SpawnPoints
        {
            get { return _spawnpoints; }
        }
        /// <summary>
        /// Leaves the level at 1 and the name null; a later Parse fills the fields.
        /// </summary>
        public LevelInfoItem() { }
        public LevelInfoItem(int levelnum, string levelname)
        {
            _level = levelnum;
            _levelname = levelname;
        }

        /// <summary>
        /// Only the direct children of tokens are matched by name here; the Player, SpawnPoints,
        /// Enemies and Props sections are walked by hand one or two levels deeper. Children with
        /// unknown names are ignored but still marked Processed at the end of the loop.
        /// </summary>
        public override void Parse(GameFramework.Script.ScriptToken tokens)
        {
            foreach (GameFramework.Script.ScriptToken t in tokens.Children)
            {
                // Tokens already marked Processed are skipped, so a token handled earlier is not
                // applied a second time.
                if (t.Processed) continue;

                if (t.Name == "Level")
                {
                    // Int32.Parse throws FormatException on non-numeric text and OverflowException
                    // for values outside the int range; nothing in this method catches either.
                    _level = Int32.Parse(t.Text); //Récupère le numéro du niveau
                }
                else if (t.Name == "Terrain")
                {
                    _terrain = t.Text;
                }
                else if (t.Name == "WaterLevel")
                {
                    _waterLevel = Int32.Parse(t.Text);
                }
                else if (t.Name == "LevelName")
                {
                    _levelname = t.Text;
                }
                else if (t.Name == "LevelScreenshotName")
                {
                    _levelscreenshotname = t.Text;
                }
                else if (t.Name == "Player")
                {
                    foreach (GameFramework.Script.ScriptToken player_child in t.Children)
                    {
                        if (player_child.Processed) continue;
                        if (player_child.Name == "Pos")
                        {
                            // Expects three space-separated numbers in x y z order, so "10 0 -5"
                            // gives Vector3(10, 0, -5). Fewer than three parts throws
                            // IndexOutOfRangeException and any extra parts are ignored; a doubled
                            // space produces an empty part, which Single.Parse rejects.
                            string[] positions = player_child.Text.Split(' ');
                            _playerPos = new Vector3(
                                Single.Parse(positions[0]),
                                Single.Parse(positions[1]),
                                Single.Parse(positions[2]));
                        }
                        // Every child of Player is marked, whatever its name, and only Pos
                        // children change anything.
                        player_child.Processed = true;
                    }
                }
                else if (t.Name == "SpawnPoints")
                {
                    // Each Pos child adds one spawn point in file order, and duplicate positions
                    // are kept.
                    foreach (GameFramework.Script.ScriptToken sp_child in t.Children)
                    {
                        if (sp_child.Processed) continue;
                        if (sp_child.Name == "Pos")
                        {
                            string[] pos = sp_child.Text.Split(' ');
                            _spawnpoints.Add(new Vector3(Single.Parse(pos[0]), Single.Parse(pos[1]), Single.Parse(pos[2])));
                            // Here only Pos children are marked; children with other names are
                            // left unprocessed.
                            sp_child.Processed = true;
                        }
                    }
                }
                else if (t.Name == "Enemies")
                {
                    foreach (GameFramework.Script.ScriptToken e in t.Children)
                    {
                        if (e.Processed) continue;
                        // Boss and Enemy entries share one layout, and the token name alone sets
                        // the boss flag, which Generate turns back into the same name.
                        if (e.Name == "Boss" || e.Name == "Enemy")
                        {
                            // Defaults for any missing child: origin position, unit scale,
                            // identity rotation and no gift; type is only assigned when a Type
                            // child is present.
                            EnemyInstanceInfo ein = new EnemyInstanceInfo();
                            ein.boss = e.Name == "Boss";
                            ein.pos = Vector3.Zero;
                            ein.scale = new Vector3(1, 1, 1);
                            ein.orientation = Quaternion.Identity;
                            ein.gift = null;

                            foreach (GameFramework.Script.ScriptToken c in e.Children)
                            {
                                if (c.Processed) continue;
                                if (c.Name == "Type")
                                {
                                    ein.type = c.Text;
                                }
                                else if (c.Name == "Pos")
                                {
                                    string[] positions = c.Text.Split(' ');
                                    ein.pos = new Vector3(
                                        Single.Parse(positions[0]),
                                        Single.Parse(positions[1]),
                                        Single.Parse(positions[2]));
                                }
                                else if (c.Name == "Scale")
                                {
                                    string[] scale = c.Text.Split(' ');
                                    ein.scale = new Vector3(
                                        Single.Parse(scale[0]),
                                        Single.Parse(scale[1]),
                                        Single.Parse(scale[2]));
                                }
                                else if (c.Name == "Orientation")
                                {
                                    string[] orientation = c.Text.Split(' ');
                                    // The text is in x y z w order, but the Axiom Quaternion
                                    // constructor takes w first, so index 3 is passed first. For
                                    // example, "0 0 0 1" yields the identity rotation. Generate
                                    // writes the same x y z w order.
                                    ein.orientation = new Quaternion(
                                        Single.Parse(orientation[3]),
                                        Single.Parse(orientation[0]),
                                        Single.Parse(orientation[1]),
                                        Single.Parse(orientation[2]));
                                }
                                else if (c.Name == "Gift")
                                {
                                    // Generate writes a Gift child only when this value is
                                    // non-null, so a round trip keeps null for enemies that have
                                    // no gift.
                                    ein.gift = c.Text;
                                }
                                // Every child is marked, including names not matched above.
                                c.Processed = true;
                            }
                            // Enemies are appended in file order, and Generate writes them back in
                            // that order.
                            _enemies.Add(ein);
                        }
                        // Children named neither Boss nor Enemy are skipped but still marked
                        // Processed.
                        e.Processed = true;
                    }
                }
                else if (t.Name == "Props")
                {
                    foreach (GameFramework.Script.ScriptToken p in t.Children)
                    {
                        if (p.Processed) continue;
                        if (p.Name == "Prop")
                        {
                            // Props take the same Type, Pos, Scale and Orientation children as
                            // enemies but have no boss flag or gift. Their defaults are the
                            // origin, unit scale and identity rotation.
                            PropInstanceInfo pin = new PropInstanceInfo();
                            pin.pos = Vector3.Zero;
                            pin.scale = Vector3.Zero;
                            pin.scale = new Vector3(1, 1, 1);
                            pin.orientation = Quaternion.Identity;

                            foreach (GameFramework.Script.ScriptToken c in p.Children)
                            {
                                if (c.Processed) continue;
                                if (c.Name == "Type")
                                {
                                    pin.type = c.Text;
                                }
                                else if (c.Name == "Pos")
                                {
                                    string[] positions = c.Text.Split(' ');
                                    pin.pos = new Vector3(
                                        Single.Parse(positions[0]),
                                        Single.Parse(positions[1]),
                                        Single.Parse(positions[2]));
                                }
                                else if (c.Name == "Scale")
                                {
                                    string[] scale = c.Text.Split(' ');
                                    pin.scale = new Vector3(
                                        Single.Parse(scale[0]),
                                        Single.Parse(scale[1]),
                                        Single.Parse(scale[2]));
                                }
                                else if (c.Name == "Orientation")
                                {
                                    string[] orientation = c.Text.Split(' ');
                                    // Same w-first reordering as for enemies: "x y z w" text
                                    // becomes Quaternion(w, x, y, z).
                                    pin.orientation = new Quaternion(
                                        Single.Parse(orientation[3]),
                                        Single.Parse(orientation[0]),
                                        Single.Parse(orientation[1]),
                                        Single.Parse(orientation[2]));
                                }
                                c.Processed = true;
                            }
                            _props.Add(pin);
                        }
                        p.Processed = true;
                    }
                }
                // The top-level child is marked whether or not its name was recognised.
                t.Processed = true;
            }
            // The base implementation receives the same token after every child visited above has
            // been marked Processed.
            base.Parse(tokens);
        }

        /// <summary>
        /// Builds a new token tree on each call and leaves this instance unchanged. The children
        /// appear in the order Level, LevelName, LevelScreenshotName, Terrain, WaterLevel, Player,
        /// SpawnPoints, Enemies, Props. The Player, SpawnPoints, Enemies and Props sections are
        /// always present, even when their lists are empty.
        /// </summary>
        public override GameFramework.Script.ScriptToken Generate()
        {
            GameFramework.Script.ScriptToken scriptType = new GameFramework.Script.ScriptToken();
            Type t = GetType();
            // The root name is the full type name, here
            // GameFramework.DungeonMasterMachine.LevelInfoItem.
            scriptType.Name = t.Namespace + "." + t.Name;

            GameFramework.Script.ScriptToken child = new GameFramework.Script.ScriptToken();
            child.Name = "Level";
            child.Text = _level.ToString();
            child.Parent = scriptType;
            scriptType.Children.Add(child);

            child = new GameFramework.Script.ScriptToken();
            child.Name = "LevelName";
            // Null when the parameterless constructor was used and no LevelName token was parsed;
            // the token then carries null text.
            child.Text = _levelname;
            child.Parent = scriptType;
            scriptType.Children.Add(child);

            child = new GameFramework.Script.ScriptToken();
            child.Name = "LevelScreenshotName";
            child.Text = _levelscreenshotname;
            child.Parent = scriptType;
            scriptType.Children.Add(child);

            child = new GameFramework.Script.ScriptToken();
            child.Name = "Terrain";
            child.Text = _terrain;
            child.Parent = scriptType;
            scriptType.Children.Add(child);

            child = new GameFramework.Script.ScriptToken();
            child.Name = "WaterLevel";
            child.Text = _waterLevel.ToString();
            child.Parent = scriptType;
            scriptType.Children.Add(child);

            child = new GameFramework.Script.ScriptToken();
            child.Name = "Player";
            child.Parent = scriptType;
            scriptType.Children.Add(child);

            GameFramework.Script.ScriptToken playerchild = new GameFramework.Script.ScriptToken();
            playerchild.Name = "Pos";
            // Components are joined with single spaces, which is the form Parse splits on.
            playerchild.Text = PlayerPos.x.ToString() + " " + PlayerPos.y.ToString() + " " + PlayerPos.z.ToString();
            playerchild.Parent = child;
            child.Children.Add(playerchild);

            // The child variable is reused for the SpawnPoints section, and playerchild is reused
            // for each of its Pos tokens.
            child = new GameFramework.Script.ScriptToken();
            child.Name = "SpawnPoints";
            child.Parent = scriptType;
            scriptType.Children.Add(child);

            // Writes one Pos per spawn point in list order, so Parse rebuilds the list in the same
            // order.
            foreach (Vector3 v in _spawnpoints)
            {
                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Pos";
                playerchild.Text = v.x.ToString() + " " + v.y.ToString() + " " + v.z.ToString();
                playerchild.Parent = child;
                child.Children.Add(playerchild);
            }

            GameFramework.Script.ScriptToken enemies = new GameFramework.Script.ScriptToken();
            enemies.Name = "Enemies";
            enemies.Parent = scriptType;
            scriptType.Children.Add(enemies);
            foreach (EnemyInstanceInfo e in _enemies)
            {
                child = new GameFramework.Script.ScriptToken();
                child.Name = (e.boss ? "Boss" : "Enemy");
                // The parent link is set here, but the token is added to enemies.Children only
                // after its own children are attached, at the end of the loop body.
                child.Parent = enemies;

                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Type";
                playerchild.Text = e.type;
                playerchild.Parent = child;
                child.Children.Add(playerchild);

                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Pos";
                playerchild.Text = e.pos.x.ToString() + " " + e.pos.y.ToString() + " " + e.pos.z.ToString();
                playerchild.Parent = child;
                child.Children.Add(playerchild);

                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Scale";
                playerchild.Text = e.scale.x.ToString() + " " + e.scale.y.ToString() + " " + e.scale.z.ToString();
                playerchild.Parent = child;
                child.Children.Add(playerchild);

                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Orientation";
                // Written in x y z w order, which Parse reorders into the w-first Axiom
                // constructor.
                playerchild.Text =
                    e.orientation.x.ToString() + " " +
                    e.orientation.y.ToString() + " " +
                    e.orientation.z.ToString() + " " +
                    e.orientation.w.ToString();
                playerchild.Parent = child;
                child.Children.Add(playerchild);

                // Gift is written only when it is set, matching the null default Parse gives to
                // enemies without one.
                if (e.gift != null)
                {
                    playerchild = new GameFramework.Script.ScriptToken("Gift", e.gift);
                    playerchild.Parent = child;
                    child.Children.Add(playerchild);
                }

                enemies.Children.Add(child);
            }

            GameFramework.Script.ScriptToken props = new GameFramework.Script.ScriptToken();
            props.Name = "Props";
            props.Parent = scriptType;
            scriptType.Children.Add(props);
            // Props are written like enemies but always under the name Prop and without a Gift
            // child.
            foreach (PropInstanceInfo p in _props)
            {
                child = new GameFramework.Script.ScriptToken();
                child.Name = "Prop";
                child.Parent = props;

                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Type";
                playerchild.Text = p.type;
                playerchild.Parent = child;
                child.Children.Add(playerchild);

                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Pos";
                playerchild.Text = p.pos.x.ToString() + " " + p.pos.y.ToString() + " " + p.pos.z.ToString();
                playerchild.Parent = child;
                child.Children.Add(playerchild);

                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Scale";
                playerchild.Text = p.scale.x.ToString() + " " + p.scale.y.ToString() + " " + p.scale.z.ToString();
                playerchild.Parent = child;
                child.Children.Add(playerchild);

                playerchild = new GameFramework.Script.ScriptToken();
                playerchild.Name = "Orientation";
                playerchild.Text =
                    p.orientation.x.ToString() + " " +
                    p.orientation.y.ToString() + " " +
                    p.orientation.z.ToString() + " " +
                    p.orientation.w.ToString();
                playerchild.Parent = child;
                child.Children.Add(playerchild);

                props.Children.Add(child);
            }
            return scriptType;
        }
    }
}
