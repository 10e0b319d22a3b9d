/*
 * Lets a level-editor agent pick a prop or enemy type from a shared list window and place it where
 * the eye ray meets the terrain. The placed object can then be carried, rotated, raised or sunk,
 * scaled or deleted. Primary toggles placing, Secondary picks an existing object under the ray,
 * and PreUpdate does the per-frame work: spawning or moving the held object, applying edits while
 * Melee, Use or Switch is held, and passing the target point to the terrain shader as a reticule.
 * The held object, the load flag and a vertical offset carry state between these calls, and a
 * change in the list selection respawns the held object as the new type.
 */
using System;
using Axiom.Math;
using Axiom.Graphics;
using GameFramework;
using GameFramework.Objects;
using GameFramework.Objects.Weapons;
using GameFramework.Objects.Agents;
using GameFramework.GUI;
using GameFramework.Input;
using GameFramework.Script;
using GameFramework.Sound;
using System.Diagnostics;
using GameFramework.Physics.CollisionShapes;
using GameFramework.DungeonMasterMachine;

namespace GameFramework.Objects.Weapons
{
    class PropPlacer : Weapon
    {
        #region Fields

        /// <summary>
        /// Shared list box whose button names encode the type: "PropPlacer/&lt;name&gt;Button" for
        /// props and "PropPlacer/&lt;name&gt;ButtonEnemy" for enemies.
        /// </summary>
        ListBox propbox;
        /// <summary>
        /// Object currently carried or edited; null when nothing is held.
        /// </summary>
        StdObject _current;
        /// <summary>
        /// Vertical offset added to the terrain hit point, kept between minus the object's
        /// bounding-box height and zero, and reset for each new spawn.
        /// </summary>
        Vector3 objoffset;
        /// <summary>
        /// While true and nothing is held, the next frame with a terrain hit spawns the selected
        /// type.
        /// </summary>
        bool load;

        #endregion

        #region Constructor

        public PropPlacer(string name, Agent owner) : base(name, owner)
        {
            _matname = "Weapons/TreeWeaponIcon";
        }

        #endregion

        #region Weapon

        protected override void Initialize()
        {
            base.Initialize();
            // The window is shared across instances; the list is built only once, later instances
            // just look it up. Each instance swaps its own held object on a change.
            if (!Gui.Instance.Windows.ContainsKey("PropPlacerWindow"))
            {
                // Parsing the GUI script creates and registers the window that the lookup below
                // relies on.
                ScriptManager.Instance.Parse("PropPlacerGui.xml");
                propbox = (ListBox)Gui.Instance.Windows["PropPlacerWindow"].Find("PropPlacer/PropBox");

                Font labelText = Gui.Instance.Fonts["LabelText"];

                foreach (var item in PropInfo.Instance.Items)
                {
                    PropInfoItem prop = item.Value;
                    Button propbutt = new Button("PropPlacer/" + prop.Name + "Button");
                    // Width grows by 18 px per character plus 20 px of padding; a four-letter name
                    // gives a 92x40 button holding a 72x32 label at (4, 4).
                    propbutt.Size = new Vector2(prop.Name.Length * 18 + 20, 40);
                    propbutt.MaterialName = "wmc.button";
                    propbutt.PressMaterialName = "wmc.button.focus";

                    Label proplabel = new Label("PropPlacer/" + prop.Name + "Label", prop.Name, labelText);
                    proplabel.Size = new Vector2(prop.Name.Length * 18, 32);
                    proplabel.Location = new Vector2(4, 4);
                    propbutt.AddElement(proplabel);

                    propbox.AddElement(propbutt);
                }

                foreach (var item in EnemyInfo.Instance.Items)
                {
                    EnemyInfoItem enemy = item.Value;
                    // The "Enemy" suffix after "Button" marks the entry as an enemy when it is
                    // selected.
                    Button propbutt = new Button("PropPlacer/" + enemy.Name + "ButtonEnemy");
                    propbutt.Size = new Vector2(enemy.Name.Length * 18 + 20, 40);
                    propbutt.MaterialName = "wmc.button";
                    propbutt.PressMaterialName = "wmc.button.focus";

                    Label proplabel = new Label("PropPlacer/" + enemy.Name + "Label", enemy.Name, labelText);
                    proplabel.Size = new Vector2(enemy.Name.Length * 18, 32);
                    proplabel.Location = new Vector2(4, 4);
                    propbutt.AddElement(proplabel);

                    propbox.AddElement(propbutt);
                }

                propbox.ViewableItems = 8;
                propbox.Circular = true;
            }
            else
            {
                propbox = (ListBox)Gui.Instance.Windows["PropPlacerWindow"].Find("PropPlacer/PropBox");
            }
            // Each instance adds its own handler to the shared list box, so every PropPlacer
            // reacts to a selection change.
            propbox.SelectedIndexChanged += new ListBox.SelectedIndexChangedEvent(ChangeMesh);

            propbox.SelectedIndex = 0;
        }

        public override void Primary(float timeSinceLast)
        {
            base.Primary(timeSinceLast);

            LevelEditorAgent ctrl = (LevelEditorAgent)Owner;
            if (ctrl.Controls.NewPressed("Fire"))
            {
                // Fire while placing drops any held object where it is and stops placing; Fire
                // while not placing starts placing.
                if (load && _current != null)
                {
                    _current.ShowBoundingBox = false;
                    _current = null;
                }
                load = !load;
            }
        }

        public override void Secondary(float timeSinceLast)
        {
            base.Secondary(timeSinceLast);

            LevelEditorAgent ctrl = (LevelEditorAgent)Owner;
            if (ctrl.Controls.NewPressed("Fire 2"))
            {
                Vector3 eyedir = ((Agent)Owner).EyeAngles.XAxis;
                // Try retrieving a colliding object
                StdObject obj = ObjectList.Instance.GetCollsionObject(((Agent)Owner).EyePosition, 30000 * eyedir);
                // A hit becomes the held object, highlighted by its bounding box, and load is set
                // so PreUpdate carries it. The previously held object loses its highlight but
                // stays in the world. objoffset is not reset, so the last offset still applies.
                if (obj != null)
                {
                    if (_current != null)
                    {
                        _current.ShowBoundingBox = false;
                    }

                    _current = obj;
                    obj.ShowBoundingBox = true;
                    load = true;
                }
            }
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            if (Owner.IsPlayer == true)
            {
                ((PlayerAgent)Owner).WeaponLabelText = "Prop Placer : ";
            }

            LevelEditorAgent ctrl = (LevelEditorAgent)Owner;
            Quaternion q = ((Agent)Owner).EyeAngles;
            Vector3 dir = q.XAxis, wPos, wNorm;
            // With none of the three modifier buttons held, the tool is in placing mode; holding
            // any of them switches to editing, where movement input drives the edit instead of
            // walking.
            if (InputHandler.Instance.Controls.Released("Melee") &&
                InputHandler.Instance.Controls.Released("Use") &&
                InputHandler.Instance.Controls.Released("Switch"))
            {
                if (Global.Terrain.GetWorldCollisionPoint(((Agent)Owner).EyePosition,
                                                          ((Agent)Owner).EyePosition + 30000 * dir,
                                                          out wPos, out wNorm))
                {
                    // if nothing is selected, and load was pressed, spawn object
                    if (_current == null)
                    {
                        if (load)
                        {
                            objoffset = new Vector3();
                            // Spawn the selected mesh
                            string name = propbox.SelectedItem.Name;
                            int index = name.IndexOf('/');
                            bool isenemy = name.EndsWith("ButtonEnemy");

                            // Extracts the type name between '/' and "Button": for
                            // "PropPlacer/OrcButtonEnemy", '/' is at 10 and "Button" at 14, so
                            // Substring(11, 3) yields "Orc".
                            name = name.Substring(index + 1, name.IndexOf("Button") - index - 1);

                            if (isenemy)
                            {
                                // Enemies are spawned through DungeonMaster.Spawn and props
                                // through PlaceProp; the returned object becomes the held one.
                                _current = DungeonMaster.Instance.Spawn(name, wPos);
                            }
                            else
                            {
                                _current = DungeonMaster.Instance.PlaceProp(name, wPos);
                            }
                        }
                    }
                    else
                    {
                        // A held object follows the hit point each frame, shifted by objoffset.
                        _current.Position = wPos + objoffset;
                    }
                }
                // allow movement
                ctrl.IgnoreMovement = false;
            }
            else
            {
                // Edits apply to any non-Prop object and to Props whose type name lacks "Spawn";
                // spawn props can only be moved and deleted.
                if (_current != null && (_current is Prop == false || (_current is Prop && ((Prop)_current).PropTypeName.Contains("Spawn") == false)))
                {
                    // Rotate
                    if (InputHandler.Instance.Controls.Pressed("Melee"))
                    {
                        ctrl.IgnoreMovement = true;

                        // Strafe input turns the object about its own Y axis, by 0.1 per unit of
                        // input.
                        if (InputHandler.Instance.Controls.StrafeMovement != 0)
                        {
                            // Rotate object around normal
                            _current.Orientation *= Quaternion.FromAngleAxis(InputHandler.Instance.Controls.StrafeMovement * 0.1f, _current.Orientation.YAxis);
                            _current.Orientation.Normalize();
                        }
                    }
                    // Scale/Move Up/Down
                    else if (InputHandler.Instance.Controls.Pressed("Use") && _current is Prop)
                    {
                        ctrl.IgnoreMovement = true;
                        // Raising and sinking work only on Props and need the eye ray to hit
                        // terrain.
                        if (InputHandler.Instance.Controls.ForwardMovement != 0 &&
                            Global.Terrain.GetWorldCollisionPoint(((Agent)Owner).EyePosition,
                                                                ((Agent)Owner).EyePosition + 30000 * dir,
                                                                out wPos, out wNorm))
                        {
                            objoffset.y += InputHandler.Instance.Controls.ForwardMovement;
                            // The clamps keep the object from rising above the hit point or
                            // sinking more than its full height: with a height of 50, an offset of
                            // -45 pushed down by 10 stops at -50.
                            if (objoffset.y > 0)
                            {
                                objoffset.y = 0;
                            }

                            float depth = (_current.BoundingBox.Maximum - _current.BoundingBox.Minimum).y;
                            if (objoffset.y < -depth)
                            {
                                objoffset.y = -depth;
                            }

                            _current.Position = wPos + objoffset;
                        }
                    }
                    else if (InputHandler.Instance.Controls.Pressed("Switch"))
                    {
                        ctrl.IgnoreMovement = true;
                        if (InputHandler.Instance.Controls.ForwardMovement != 0)
                        {
                            // Scale changes uniformly by 0.1 per unit of forward input; one unit
                            // from scale 1 gives 1.1 on each axis.
                            float scaleStep = InputHandler.Instance.Controls.ForwardMovement * 0.1f;
                            _current.Scale += new Vector3(scaleStep, scaleStep, scaleStep);
                        }
                    }
                }
                else if (_current == null && InputHandler.Instance.Controls.Pressed("Use"))
                {
                    // With nothing held, Use plus forward input raises or lowers the global water
                    // height by 20 per unit.
                    ctrl.IgnoreMovement = true;
                    if (InputHandler.Instance.Controls.ForwardMovement != 0)
                    {
                        Global.WaterHeight += InputHandler.Instance.Controls.ForwardMovement * 20.0f;
                    }
                }
            }

            // Delete object
            if (InputHandler.Instance.Controls.NewPressed("Crouch") && _current != null)
            {
                // Clearing load as well keeps the next frame from spawning a replacement.
                ObjectList.Instance.DeleteObject(_current);
                _current = null;
                load = false;
            }

            if (ctrl.Controls.NewPressed("Up"))
            {
                propbox.PreviousElement();
            }

            if (ctrl.Controls.NewPressed("Down"))
            {
                propbox.NextElement();
            }

            if (Owner is LevelEditorAgent)
            {
                // RayTest
                Agent agent = (Agent)Owner;
                Vector3 fpos = agent.Position + agent.EyeOffset;
                Global.Terrain.GetWorldCollisionPoint(fpos, fpos + agent.EyeDirection * 30000, out wPos, out wNorm);

                // Targetting Reticule
                GpuProgramParameters args = MaterialManager.Instance.GetByName("Terrain/TerrainMat").GetTechnique(0).GetPass(0).FragmentProgramParameters;
                // The terrain material's fragment program draws the reticule at cpos. lradius is
                // half the held object's bounding-box diagonal, or 300 with nothing held, and
                // hradius is 100 larger; a diagonal of 400 gives 200 and 300.
                args.SetNamedConstant("cpos", wPos);
                float radius = (_current == null ? 300 : (_current.BoundingBox.Maximum - _current.BoundingBox.Minimum).Length / 2);
                args.SetNamedConstant("lradius", new Vector3(radius, 0, 0));
                args.SetNamedConstant("hradius", new Vector3(radius + 100, 0, 0));
            }
        }

        public override void Equip()
        {
            Gui.Instance.Windows["PropPlacerWindow"].Show();
            base.Equip();
        }

        public override void Unequip()
        {
            Gui.Instance.Windows["PropPlacerWindow"].Hide();
            if (_current != null)
            {
                // Unequipping deletes any held object, including one picked from the world,
                // whereas Fire leaves it in place.
                ObjectList.Instance.DeleteObject(_current);
                _current = null;
                load = false;
            }
             
            base.Unequip();
        }

        private void ChangeMesh(object sender)
        {
            // Only a held object is replaced. The new type is created at the old position, without
            // the old orientation or scale.
            if (_current != null)
            {
                string name = propbox.SelectedItem.Name;
                int index = name.IndexOf('/');
                bool isenemy = name.EndsWith("ButtonEnemy");

                name = name.Substring(index + 1, name.IndexOf("Button") - index - 1);

                Vector3 pos = _current.Position;
                ObjectList.Instance.DeleteObject(_current);

                if (isenemy)
                {
                    _current = DungeonMaster.Instance.Spawn(name, pos);
                }
                else
                {
                    _current = DungeonMaster.Instance.PlaceProp(name, pos);
                }
            }

            // The menu sound plays on every selection change, on a channel named from
            // Global.GetUniqueName().
            SoundManager.Instance.PlaySound("menusound", "menusoundchannel" + Global.GetUniqueName());
        }

        #endregion
    }
}
