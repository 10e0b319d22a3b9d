/*
 * A free-flying agent for editing a level. It moves without collision, drives its own camera, and
 * shows its tools, held as weapons, in a circular horizontal list box at the bottom of the screen.
 * Initialize runs once and must come before AddWeapon and EquipWeapon, which use that list box.
 * Each frame PreUpdate reads the first controls set to cycle tools, change brush size, fire the
 * current tool and set movement targets; PostUpdate then puts the camera at the agent's eye.
 * IgnoreMovement pauses both the movement and the camera steps.
 */
using System;

using Axiom.Math;
using Axiom.Core;
using Axiom.Graphics;

namespace GameFramework.Objects.Agents
{
    internal class LevelEditorAgent : Agent
    {
        GameFramework.Input.Controls _controls;
        /// <summary>
        /// Guards Initialize so the movement, camera and GUI are built only once.
        /// </summary>
        bool initialized = false;
        bool ignoremovement = false;

        Camera _camera;
        GameFramework.GUI.ListBox _weaponslistbox;

        /// <summary>
        /// Passed to the current weapon as ToolSize every frame; kept at 1 or more.
        /// </summary>
        int brushsize = 7;

        public LevelEditorAgent() { }
        public LevelEditorAgent(Vector3 pos, Vector3 vel, Quaternion orientation) : base(pos, vel, orientation) { }
        public LevelEditorAgent(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner) : base (pos, vel, orientation,owner) { }

        protected override void Initialize()
        {
            if (!initialized)
            {
                base.Initialize();
                initialized = true;

                Movement.AgentMovement movement = new GameFramework.Movement.NoclipMovement("noclip",this);
                    movement.MaxSpeed = 500.0f * 15.0f;
                    movement.Friction = 500.0f * 10.0f;
                    // Resulting values: MaxSpeed 7500, Friction 5000, Acceleration 8000.
                    movement.Acceleration = movement.Friction + 300.0f * 10.0f;

                AddMovement(movement);
                SetMovement("noclip");

                EyeOffset = new Vector3(15, 90, 0);

                // A failed lookup of the named camera falls back to creating it, so an existing
                // editor camera is reused.
                try { _camera = Global.Mgr.GetCamera("LevelEditorCam"); }
                catch { _camera = Global.Mgr.CreateCamera("LevelEditorCam"); }

                _camera.Position = Position + EyeOffset;
                _camera.Orientation = Orientation;
                _camera.Near = 5.0f;

                _controls = GameFramework.Input.InputHandler.Instance.ControlsArray[0]; //Quick access
                _controls.Sensitivity = 0.13f; //Hardcoded

                GameFramework.GUI.Window infowindow = new GameFramework.GUI.Window("LevelEditorInfoWindow");
                                        infowindow.Location = Vector2.Zero;
                                        // Covers the whole first viewport; AddWeapon positions the
                                        // list box inside it.
                                        infowindow.Size = new Vector2((float)Global.RenderWindow.GetViewport(0).ActualWidth, (float)Global.RenderWindow.GetViewport(0).ActualHeight);
                GameFramework.GUI.Font font = GUI.Gui.Instance.Fonts["HUDText"];

                _weaponslistbox = new GUI.ListBox("WeaponList");
                    _weaponslistbox.Circular = true;
                    _weaponslistbox.Fill = GameFramework.GUI.ListBox.Orientation.Horizontal;
                    infowindow.AddElement(_weaponslistbox);

                GUI.Gui.Instance.Windows["LevelEditorInfoWindow"].Hide();
            }
        }

        public GameFramework.Input.Controls Controls
        {
            get { return _controls; }
        }

        public Camera Camera
        {
            get { return _camera; }
        }

        public override Vector3 EyeDirection
        {
            // Read from the camera, so it includes pitch and reflects the orientation set by the
            // previous PostUpdate.
            get { return _camera.Direction; }
        }

        public override Quaternion EyeAngles
        {
            // Applies a quarter turn about Y, the opposite of the quarter turn PostUpdate puts on
            // the camera.
            get { return _camera.Orientation * Quaternion.FromAngleAxis((float)(Math.PI * 0.5), Vector3.UnitY); }
        }

        public bool IgnoreMovement
        {
            get { return ignoremovement; }
            set { ignoremovement = value; }
        }

        public override void PreUpdate(float timeSinceLast)
        {
            base.PreUpdate(timeSinceLast);

            Global.Terrain.ProjectTextureSize = 0.0f;
            int index;

            if ((_controls.NewPressed("CycleWeaponsForward") || _controls.NewPressed("CycleWeaponsBackward") || _controls.MouseRelZ != 0) && WeaponsList.Count > 0)
            {
                // IndexOf gives -1 when the current weapon is not in the list, so forward lands on
                // 0.
                index = WeaponsList.IndexOf(Weapon);

                // The Count added before subtracting keeps the backward result non-negative.
                // Example: with 3 weapons, index 0 goes back to (0 + 3 - 1) % 3 = 2.
                if (_controls.NewPressed("CycleWeaponsForward") || _controls.MouseRelZ > 0)
                    index = (index + 1) % WeaponsList.Count;
                else if (_controls.MouseRelZ != 0 || _controls.NewPressed("CycleWeaponsBackward"))
                    index = (index + WeaponsList.Count - 1) % WeaponsList.Count;

                EquipWeapon(WeaponsList[index].Name);
            }

            if (_controls.NewPressed("IncreaseBrushSize"))
                brushsize++;

            // Math.Max receives the decremented value and stores it back, so the floor is 1: at 1
            // the decrement gives 0, and Max(0, 1) restores 1.
            if (_controls.NewPressed("DecreaseBrushSize"))
                brushsize = Math.Max(brushsize -= 1, 1);

            if (Weapon != null)
            {
                Weapon.ToolSize = brushsize;

                // Only one branch runs per frame, tested in this order, so holding Fire hides any
                // Fire 2 press or release.
                if (_controls.Pressed("Fire")) Weapon.Primary(timeSinceLast);
                else if (_controls.NewReleased("Fire")) Weapon.PrimaryRelease(timeSinceLast);
                else if (_controls.Pressed("Fire 2")) Weapon.Secondary(timeSinceLast);
                else if (_controls.NewReleased("Fire 2")) Weapon.SecondaryRelease(timeSinceLast);
            }

            Vector3 right, up, direction;
            // The axes come out in x, y, z order, so right here is the orientation's local z axis.
            Orientation.ToAxes(out direction, out up, out right);

            GameFramework.Movement.AgentMovement movement = (GameFramework.Movement.AgentMovement)Movement;

            if (!ignoremovement)
            {
                // Forward follows the camera direction, pitch included, while strafing uses the
                // agent's own axis.
                movement.TargetDirection = _controls.ForwardMovement * EyeDirection + _controls.StrafeMovement * right;
                movement.Jump = 0.0f;

                // Jump is zeroed every frame, so a jump lasts one frame and needs a fresh press
                // while on the ground.
                if (_controls.NewPressed("Jump") && OnGround)
                    movement.Jump = 1500.0f;

                // Yaw is in degrees, negated and converted to radians: a Yaw of 90 turns by -PI/2.
                movement.TargetOrientation = CoordinateFrame * Quaternion.FromAngleAxis((float)(Math.PI * -_controls.Yaw / 180), Vector3.UnitY);
            }
        }

        public override void PostUpdate(float timeSinceLast)
        {
            base.PostUpdate(timeSinceLast);

            if (!ignoremovement)
            {
                // The camera is rebuilt from the agent's orientation each frame: a quarter turn
                // about Y, then the pitch about X, then the eye position.
                _camera.Orientation = Orientation;
                _camera.Orientation *= Quaternion.FromAngleAxis((float)(Math.PI * -0.5), Vector3.UnitY);
                _camera.Orientation *= Quaternion.FromAngleAxis((float)(Math.PI * -_controls.Pitch / 180), Vector3.UnitX);
                _camera.Position = EyePosition;
            }
        }

        public void ClearWeapons()
        {
            // The null check lets this run before Initialize has created the list box.
            if (_weaponslistbox != null)
                _weaponslistbox.Clear();

            _weapons.Clear();
        }

        public override bool AddWeapon(GameFramework.Objects.Weapons.Weapon weapon)
        {
            // The button name is the key EquipWeapon later searches the list box for.
            GameFramework.GUI.Button maineditorbutton = new GUI.Button("LevelEditor" + weapon.Name +  "Button");
            GameFramework.GUI.Window icon;

            // An icon window already registered under this weapon's name is reused instead of
            // created.
            if (!GUI.Gui.Instance.Windows.ContainsKey("LevelEditor" + weapon.Name + "Window"))
                icon = new GameFramework.GUI.Window("LevelEditor" + weapon.Name + "Window");
            else
                icon = GUI.Gui.Instance.Windows["LevelEditor" + weapon.Name + "Window"];
            
            maineditorbutton.AddElement(icon);

            maineditorbutton.MaterialName = "wmc.button";
            maineditorbutton.PressMaterialName = "wmc.button.focus";
            maineditorbutton.Size = new Vector2(75, 75);
            maineditorbutton.Location = Vector2.Zero;

            icon.MaterialName = weapon.MaterialName;
            icon.Size = new Vector2(64, 64);
            // Centres the icon in the button: (75 - 64) / 2 puts it 5.5 units in on each axis.
            icon.Location = (maineditorbutton.Size - icon.Size) / 2;

            _weaponslistbox.AddElement(maineditorbutton);

            Vector2 dimensions;
            dimensions = new Vector2(Global.RenderWindow.GetViewport(0).ActualWidth, Global.RenderWindow.GetViewport(0).ActualHeight);
            // Recomputed after every add from the list box's current size: centred horizontally,
            // with its bottom edge on the viewport's bottom.
            _weaponslistbox.Location = new Vector2((dimensions.x - _weaponslistbox.Size.x) / 2, dimensions.y - _weaponslistbox.Size.y);

            return base.AddWeapon(weapon);
        }

        public override bool EquipWeapon(string name)
        {
            // Selects the button whose name AddWeapon built for this weapon; with no match the
            // selection is left unchanged.
            for (int i = 0; i < _weaponslistbox.Children.Count; i++)
            {
                if (_weaponslistbox.Children[i].Name == "LevelEditor" + name + "Button")
                {
                    _weaponslistbox.SelectedIndex = i;
                    break;
                }
            }

            return base.EquipWeapon(name);
        }
    }
}
