/*
 * Runs the player-controlled agent each frame. It turns one player's controls into movement
 * targets, weapon use and a camera pose, keeps a physics sphere paired with the agent, switches
 * game states on level-up or death, and keeps a HUD for that player up to date. Initialize sets up
 * the walk, swim, noclip and extrude movement modes and the starting stats once. The camera,
 * controls and HUD need the player index from ObjectList, so InitializePlayerSpecific retries from
 * PreUpdate until that index exists. PreUpdate reads input and copies the body's position onto the
 * agent. PostUpdate aims the camera, picks the walk animation and moves the body back onto the
 * agent.
 */
namespace GameFramework.Objects.Agents
{
#region Usings
using System;

using Axiom.Core;
using Axiom.Math;

using GameFramework.GUI;
using GameFramework.Input;
using GameFramework.Movement;
using GameFramework.Objects.Weapons;
using GameFramework.Physics;
using GameFramework.Physics.CollisionShapes;
using GameFramework.States;
#endregion

class PlayerAgent : Agent
{
    /// <summary>
    /// Stays -1 until ObjectList reports a position for this agent. The camera, controls and HUD
    /// element names all depend on it.
    /// </summary>
    int _playerIndex = -1;
    Controls _controls;
    Camera _camera;
    Label _hplabel;
    Label _weplabel;
    Label _explabel;
    int _expNextLevel;
    int _level;
    TerrainWeapon _leveledittw;
    /// <summary>
    /// Brush size passed to the equipped weapon's ToolSize every frame. DecreaseBrushSize never
    /// takes it below 1.
    /// </summary>
    int _leveleditsize = 7;
    bool initialized = false;
    /// <summary>
    /// Set once the player index is known and the camera, controls and HUD exist. PreUpdate does
    /// nothing beyond the base update until then.
    /// </summary>
    bool playeradded = false;
    bool ignoremovement = false;
    bool _inmultiplayer;
    ListBox _weaponslistbox;
    /// <summary>
    /// Wall walk energy, kept between 0 and 100. PreUpdate drains and refills it at 10 per second.
    /// </summary>
    float _wallWalkCharge = 100;
    Label _wallwalklabel;
    string defaultmovement = "walk";
    Label _giftlabel;
    /// <summary>
    /// Seconds left to show the gift message. ReceiveGift sets it to 10 and PreUpdate counts it
    /// down by frame time.
    /// </summary>
    float _glCount = 0;
    RigidBody body;
    /// <summary>
    /// The body's sphere radius; the body's centre stands this far above the agent's feet.
    /// </summary>
    float bodyradius;
    /// <summary>
    /// Number of PreUpdate calls before the physics body is created. With 2, the body appears on
    /// the second update after the player is added.
    /// </summary>
    int updatecount = 0;

    public PlayerAgent()
        : base()
    {
    }

    public PlayerAgent(Vector3 pos, Vector3 vel, Quaternion orientation)
        : base(pos, vel, orientation)
    {
    }

    public PlayerAgent(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner)
        : base(pos, vel, orientation, owner)
    {
    }

    protected override void Initialize()
    {
        // Only the movement setup and the stats run once. The index, team, model and base
        // animation below are set again on every call.
        if (!initialized)
        {
            base.Initialize();
            initialized = true;
            this.Scale = new Vector3(4, 4, 4);
            _leveledittw = new TerrainWeapon("LevelEditTerrainTool", this);
            AgentMovement walk = new WalkMovement("walk", this);
            walk.MaxSpeed = 1000f;
            walk.Friction = 2500f;
            // Acceleration is set 1500 above friction, which gives 4000.
            walk.Acceleration = walk.Friction + 1500f;
            walk.AngularVelocity = -1f;
            walk.Gravity = new Vector3(0, -4000, 0);
            AddMovement(walk);

            AgentMovement swim = new WaterMovement("swim", this);
            // Swimming uses three quarters of the walk tuning (top speed 750, acceleration 3000,
            // friction 1875) and keeps the same turn rate and gravity.
            swim.MaxSpeed = 3 * walk.MaxSpeed / 4;
            swim.Acceleration = 3 * walk.Acceleration / 4;
            swim.Friction = 3 * walk.Friction / 4;
            swim.AngularVelocity = walk.AngularVelocity;
            swim.Gravity = walk.Gravity;
            AddMovement(swim);

            AgentMovement noclip = new NoclipMovement("noclip", this);
            // Noclip sets no gravity or angular velocity here and is much faster: top speed 7500
            // and acceleration 8000.
            noclip.MaxSpeed = 7500f;
            noclip.Friction = 5000f;
            noclip.Acceleration = noclip.Friction + 3000f;
            AddMovement(noclip);

            AgentMovement extrude = new ExtrudeMovement("extrudemove", this);
            extrude.MaxSpeed = walk.MaxSpeed;
            extrude.Friction = walk.Friction;
            extrude.Acceleration = walk.Acceleration;
            extrude.AngularVelocity = walk.AngularVelocity;
            extrude.Gravity = walk.Gravity;

            AddMovement(extrude);

            SetMovement("walk");

            // Scale is multiplied in component by component, so with the scale of 4 set above, the
            // eye sits 320 units above the agent's origin.
            this.EyeOffset = new Vector3(0f, 80f, 0f) * Scale;
            ResetStats();
            this.Team = "player";

            SetModel("white_deity.mesh", new Vector3(-15, 0, 0),
                    Quaternion.FromAngleAxis((float)(System.Math.PI / 2.0), Vector3.UnitY) * Quaternion.Identity
                    );
            SetBaseAnimation("stand", 1f, true);
            updatecount = 2;
            // If the agent is not yet in ObjectList's player list, this returns early and
            // PreUpdate tries again.
            this.InitializePlayerSpecific();
        }
        
        // Refreshes the index on every call. Camera and HUD names keep the index that
        // InitializePlayerSpecific first found.
        _playerIndex = ObjectList.Instance.PlayerIndex(this);
        this.Team = "player";
        SetModel("white_deity.mesh", new Vector3(-15, 0, 0),
                Quaternion.FromAngleAxis((float)(System.Math.PI / 2.0), Vector3.UnitY) * Quaternion.Identity
                );
        SetBaseAnimation("stand", 1f, true);
    }

    /// <summary>
    /// Gives the player a new player's stats: level 1, no experience, 100 health, strength and
    /// intelligence 1.
    /// </summary>
    public void ResetStats()
    {
        this.HP = 100;
        this.HPMax = 100;
        this.Experience = 0;
        _expNextLevel = 100;
        _level = 1;
        this.Strength = 1;
        this.Intelligence = 1;
    }

    public bool InMultiplayer
    {
        get { return _inmultiplayer; }
        set { _inmultiplayer = value; }
    }

    public bool IgnoreMovement
    {
        get { return ignoremovement; }
        set { ignoremovement = value; }
    }

    public Controls Controls
    {
        get { return _controls; }
    }

    public int Index
    {
        get { return _playerIndex; }
    }

    public Camera Camera
    {
        get { return _camera; }
    }
    public override bool IsPlayer
    {
        get { return true; }
    }

    public override Vector3 EyeDirection
    {
        get
        {
            return _camera.Direction;
        }
    }

    public override Quaternion EyeAngles
    {
        get
        {
            // Adds back the quarter turn about Y that PostUpdate takes off when aiming the camera,
            // so the result is the agent's frame with the camera pitch included.
            return _camera.Orientation * Quaternion.FromAngleAxis((float)(Math.PI / 2.0), Vector3.UnitY);
        }
    }

    public int Level
    {
        get { return _level; }
        set { _level = value; }
    }

    public int ExperienceNextLevel
    {
        get { return _expNextLevel; }
        set { _expNextLevel = value; }
    }

    public string WeaponLabelText
    {
        // Uses a HUD label that exists only after InitializePlayerSpecific has succeeded.
        get { return _weplabel.Text; }
        set { _weplabel.Text = value; }
    }

    public string DefaultMovement
    {
        get { return defaultmovement; }
        set { defaultmovement = value; }
    }

    public void ResetPhysics()
    {
        // Drops the current body so that PreUpdate builds a new one two updates later, at the
        // agent's position and sized from the bounding box at that time.
        if (body != null)
        {
            body.Disable();
            body = null;
        }
        updatecount = 2;
    }

    public override void PreUpdate(float timeSinceLast)
    {
        base.PreUpdate(timeSinceLast);

        // Retried every frame, because the player index can still be unknown when Initialize runs;
        // until it is known there is no HUD or controls to update.
        InitializePlayerSpecific();
        if (!playeradded)
        {
            return;
        }

        // If there are weapons but none is equipped, the first one is equipped automatically.
        if (Weapon == null && WeaponsList.Count > 0)

        {
            EquipWeapon(WeaponsList[0].Name);
        }

        // Until the body exists, the agent moves on its own and only the countdown advances.
        if (body == null)
        {
            updatecount--;
            if (updatecount == 0)
            {
                Vector3 size = BoundingBox.Maximum - BoundingBox.Minimum;
                // The radius is half the smaller of the horizontal extents. For a 60 x 100 x 40 box
                // the sphere gets 20, and height is ignored.
                bodyradius = System.Math.Min(size.x, size.z) / 2;
                SphereShape shape = new SphereShape(bodyradius);
                // The sphere's centre is placed bodyradius along the agent's up axis, so the
                // bottom of the sphere meets the agent's feet.
                body = PhysicsManager.Instance.CreateRigidBody(1000, Position + Orientation.YAxis * bodyradius, Orientation, shape);
            }
        }
        else
        {
            // Once the body exists, the agent follows it: the body's centre, moved back down by
            // the radius, becomes the agent's position.
            Position = body.Position - Orientation.YAxis * bodyradius;
        }

        // Level-ups happen only in single player. The state change is requested on every update
        // while experience is at or above the threshold.
        if (Experience >= _expNextLevel && !InMultiplayer)
        {
            GameFramework.States.GameStateMachine.Instance.SetState("LevelUpState");
        }

        if (HP <= 0)
        {
            if (!InMultiplayer)
            {
                GameFramework.States.GameStateMachine.Instance.SetState("GameOverState");
            }
            else
            {
                MultiplayerState multiplayer = (MultiplayerState)GameStateMachine.Instance.Find("MultiplayerState");
                multiplayer.GameType.NotifyPlayerDeath(_playerIndex);
                SetBaseAnimation("death", 2f, false);
            }
        }

        _hplabel.Text = "Health: " + HP + "/" + HPMax;

        if (_glCount > 0)
        {
            _giftlabel.Show();
            _glCount -= timeSinceLast;
        }
        else
        {
            _giftlabel.Hide();
        }

        Global.Terrain.ProjectTextureSize = 0.0f;
        _leveledittw.Unequip();

        if ((_controls.NewPressed("CycleWeaponsForward") || _controls.NewPressed("CycleWeaponsBackward") || _controls.MouseRelZ != 0) && WeaponsList.Count > 0)
        {
            // If no weapon is equipped the index is -1. A forward step then gives slot 0, and a
            // backward step gives Count - 2. With no weapons there is nothing to cycle.
            int newindex = WeaponsList.IndexOf(Weapon);
            // Forward wins when both directions are asked for in one frame. With three weapons and
            // slot 0 equipped, forward gives 1 and backward gives (0 + 3 - 1) % 3 = 2.
            if (_controls.NewPressed("CycleWeaponsForward") || _controls.MouseRelZ > 0)
            {
                newindex = (newindex + 1) % WeaponsList.Count;
            }
            else if (_controls.MouseRelZ != 0 || _controls.NewPressed("CycleWeaponsBackward"))
            {
                newindex = (newindex + WeaponsList.Count - 1) % WeaponsList.Count;
            }

            EquipWeapon(WeaponsList[newindex].Name);
        }

        if (_controls.NewPressed("IncreaseBrushSize"))
        {
            _leveleditsize++;
        }

        if (_controls.NewPressed("DecreaseBrushSize"))
        {
            _leveleditsize--;
            if (_leveleditsize < 1)
            {
                _leveleditsize = 1;
            }
        }

        if (Weapon != null)
        {
            Weapon.ToolSize = _leveleditsize;
            // Only one fire action runs per frame. Holding primary fire blocks any secondary
            // input, and the secondary branches run only when primary is neither held nor just
            // released.
            if (_controls.Pressed("Fire"))
            {
                Weapon.Primary(timeSinceLast);
                SetGestureAnimation("attack flinch", 2f);
            }
            else if (_controls.NewReleased("Fire"))
            {
                Weapon.PrimaryRelease(timeSinceLast);
            }
            else if (_controls.Pressed("Fire 2"))
            {
                Weapon.Secondary(timeSinceLast);
            }
            else if (_controls.NewReleased("Fire 2"))
            {
                Weapon.SecondaryRelease(timeSinceLast);
            }
        }

        // Wall walking is handled only after the gift has been received and only in single player.
        // Otherwise the charge label is blanked.
        if (HasMovement("wallwalk") && !_inmultiplayer)
        {
            _wallwalklabel.Text = "Wall Walk Charge : " + (int)_wallWalkCharge + "/100";

            if (Movement.Name == "wallwalk")
            {
                if (!((WallWalkMovement)Movement).IsReset)
                {
                    // At 10 per second a full charge empties in 10 seconds. The drain stops once
                    // the movement reports it is reset.
                    _wallWalkCharge -= 10 * timeSinceLast;
                    _wallWalkCharge = _wallWalkCharge < 0 ? 0 : _wallWalkCharge;
                }
                // Wall walking ends by resetting the movement, either when the key is let go or
                // when the charge runs out.
                if ((Movement.Name == "wallwalk" || Movement.Name == "extrudemove") && (_controls.Released("AlternateMovement") || _wallWalkCharge <= 0) && !((WallWalkMovement)Movement).IsReset)
                {
                    ((WallWalkMovement)Movement).Reset();
                }
            }
            else
            {
                // Refills at the same 10 per second while not wall walking, up to 100. Any charge
                // above zero is enough to start again.
                _wallWalkCharge += 10 * timeSinceLast;
                _wallWalkCharge = _wallWalkCharge > 100 ? 100 : _wallWalkCharge;

                if (_wallWalkCharge > 0 && _controls.NewPressed("AlternateMovement"))
                {
                    SetMovement("wallwalk");
                }
            }
        }
        else
        {
            _wallwalklabel.Text = "";
        }

        // Wall walk and noclip ignore water. Other modes switch between swim and walk by comparing
        // the bounding box centre with the water height, so under water any mode other than swim,
        // extrudemove included, is replaced by swim.
        if (Movement.Name != "wallwalk" && Movement.Name != "noclip")
        {
            if (Movement.Name == "swim")
            {
                if (BoundingBox.Center[1] > Global.WaterHeight)
                {
                    SetMovement("walk");
                }
            }
            else if (BoundingBox.Center[1] < Global.WaterHeight)
            {
                SetMovement("swim");
            }
        }

        Vector3 forward, up, side;
        // Forward is the direction used for walking and side the strafe axis.
        Orientation.ToAxes(out forward, out up, out side);
        AgentMovement movement = (AgentMovement)Movement;
        // Noclip and swim move along the view direction, so looking up or down moves the player
        // vertically. Other modes use the body's forward axis.
        if (Movement.Name.Equals("noclip") || Movement.Name.Equals("swim"))
        {
            movement.TargetDirection = _controls.ForwardMovement * EyeDirection + _controls.StrafeMovement * side;
        }
        else
        {
            movement.TargetDirection = _controls.ForwardMovement * forward + _controls.StrafeMovement * side;
        }
        // Jump is cleared every frame, so the 1500 applies only on the frame the key is first
        // pressed while on the ground.
        movement.Jump = 0;
        if (_controls.NewPressed("Jump") && OnGround)
        {
            movement.Jump = 1500;
        }
        // Yaw from the controls is in degrees and is turned into radians with a negative sign. A
        // yaw of 90 gives a rotation of -π/2 about Y on top of the agent's CoordinateFrame.
        movement.TargetOrientation = CoordinateFrame * Quaternion.FromAngleAxis((float)(-Math.PI * _controls.Yaw / 180), Vector3.UnitY);
    }

    public override void PostUpdate(float timeSinceLast)
    {
        base.PostUpdate(timeSinceLast);

        // While IgnoreMovement is set, the camera, the walk animation and the physics body are all
        // left alone.
        if (!ignoremovement)
        {
            _camera.Orientation = Orientation;
            // The quarter turn about Y, then the pitch about X, build the camera view from the
            // agent's frame. EyeAngles undoes the first turn.
            _camera.Orientation *= Quaternion.FromAngleAxis((float)(-Math.PI / 2.0), Vector3.UnitY);
            _camera.Orientation *= Quaternion.FromAngleAxis((float)(-Math.PI * _controls.Pitch / 180), Vector3.UnitX);
            _camera.Position = EyePosition;
            Vector3 x = Orientation * Vector3.UnitX;
            Vector3 y = Orientation.YAxis;
            Vector3 v = this.Velocity;
            // The sign of the velocity along the local X axis decides whether the walk animation
            // plays forward or backward.
            int sign = v.Dot(x) > 0 ? 1 : -1;
            // Removing the part of the velocity along the up axis leaves only horizontal speed, so
            // falling does not drive the walk cycle.
            v -= v.Dot(y) * y;
            float speed = v.Length;

            if (speed < 1)
            {
                SetBaseAnimation("stand", 1f, true);
            }
            else
            {
                // Playback rate grows with speed. Moving forward at 1000 units per second plays
                // the walk at rate 2, and the same speed in reverse plays it at -2.
                SetBaseAnimation("walk", sign * speed / 500, true);
            }

            if (body != null)
            {
                // The body is moved back to the agent and its velocity is cleared. Any push the
                // physics step then gives it is what the next PreUpdate copies onto the agent.
                body.Translate(Position + Orientation.YAxis * bodyradius - body.Position);
                body.ResetVelocity();
            }

        }
    }

    public void ClearWeapons()
    {
        if (_weaponslistbox != null)
        {
            _weaponslistbox.Clear();
        }
        // The weapon list is cleared even if the HUD was never built.
        _weapons.Clear();
    }

    /// <summary>
    /// Requires InitializePlayerSpecific to have run, because the button goes into the weapons list
    /// box that it creates.
    /// </summary>
    public override bool AddWeapon(Weapon weapon)
    {
        // Names carry the player index so that each player's HUD elements stay distinct in the
        // GUI's tables.
        Button button = new Button(weapon.Name + "Button" + _playerIndex);
        Window icon;

        // An icon window already registered under this name is reused rather than creating a
        // second one.
        if (!Gui.Instance.Windows.ContainsKey(weapon.Name + "Window" + _playerIndex))
        {
            icon = new Window(weapon.Name + "Window" + _playerIndex);
        }
        else
        {
            icon = Gui.Instance.Windows[weapon.Name + "Window" + _playerIndex];
        }

        button.AddElement(icon);
        button.MaterialName = "wmc.button";
        button.PressMaterialName = "wmc.button.focus";
        button.Size = new Vector2(75f, 75f);
        button.Location = new Vector2(0.0f, 0.0f);

        icon.MaterialName = weapon.MaterialName;
        icon.Size = new Vector2(64f, 64f);
        // Centring the 64 pixel icon in the 75 pixel button puts it 5.5 pixels in from each edge.
        icon.Location = (button.Size - icon.Size) * 0.5f;

        _weaponslistbox.AddElement(button);

        Vector2 viewsize = new Vector2(
            Global.RenderWindow.GetViewport(_playerIndex).ActualWidth,
            Global.RenderWindow.GetViewport(_playerIndex).ActualHeight);
        // The list box is centred horizontally and sits on the bottom of this player's viewport.
        // An 800 x 600 viewport with a 225 x 75 box puts it at (287.5, 525).
        _weaponslistbox.Location = new Vector2(
            (viewsize.x - _weaponslistbox.Size.x) * 0.5f,
            (viewsize.y - _weaponslistbox.Size.y));

        return base.AddWeapon(weapon);
    }

    public override bool EquipWeapon(string name)
    {
        int i;
        // Selects the button whose name matches. If none matches, the selection stays as it was.
        for (i = 0; i < _weaponslistbox.Children.Count; i++)
        {
            if (_weaponslistbox.Children[i].Name == name + "Button" + _playerIndex)
            {
                _weaponslistbox.SelectedIndex = i;
                break;
            }
        }

        Vector2 viewsize = new Vector2(
            Global.RenderWindow.GetViewport(_playerIndex).ActualWidth,
            Global.RenderWindow.GetViewport(_playerIndex).ActualHeight);
        // Placed the same way as in AddWeapon.
        _weaponslistbox.Location = new Vector2(
            (viewsize.x - _weaponslistbox.Size.x) * 0.5f,
            (viewsize.y - _weaponslistbox.Size.y));

        return base.EquipWeapon(name);
    }

    public override void ReceiveGift(string gift)
    {
        switch (gift)
        {
            case "WallWalking":
                // Granted only once, and only if there is a walk mode to copy the tuning from and
                // no wallwalk mode yet.
                if (HasMovement("walk") && !HasMovement("wallwalk"))
                {
                    AgentMovement move = (AgentMovement)GetMovement("walk");
                    AgentMovement newmove = new WallWalkMovement("wallwalk", this);
                    newmove.MaxSpeed = move.MaxSpeed;
                    newmove.Friction = move.Friction;
                    newmove.Acceleration = move.Acceleration;
                    newmove.AngularVelocity = move.AngularVelocity;
                    newmove.Gravity = move.Gravity;
                    AddMovement(newmove);
                    _giftlabel.Text = "You have gained the ability to walk on walls.\nHold shift to activate this power.";
                    _glCount = 10;
                }
                break;
            case "FlameThrower":

                // Each FlameThrower gift gets a new unique name, so every one adds a separate
                // weapon.
                string name = Global.GetUniqueName();
                AddWeapon(new FlameThrower(name, this));
                _giftlabel.Text = "You have gained the ability to spray fire.\nSelect it as a weapon to use it.";
                _glCount = 10;

                break;
        }

        // Gifts not matched above reach only the base class.
        base.ReceiveGift(gift);
    }

    private void InitializePlayerSpecific()
    {
        // The setup runs once. Until ObjectList gives a non-negative index, it returns without
        // marking the player added.
        if (!playeradded)
        {
            _playerIndex = ObjectList.Instance.PlayerIndex(this);
            if (_playerIndex < 0)
            {
                return;
            }
            playeradded = true;

            // The camera and controls are chosen by the player index: the camera named PlayerCam
            // plus the index, and the matching entry of the controls array.
            _camera = Global.Mgr.GetCamera("PlayerCam" + _playerIndex);
            _camera.Position = this.Position + this.EyeOffset;
            _camera.Orientation = this.Orientation;
            _camera.Near = 5f;
            _controls = global::GameFramework.Input.InputHandler.Instance.ControlsArray[_playerIndex];
            _controls.Sensitivity = 0.13f;

            Window infoWindow = new Window("PlayerInfoWindow" + _playerIndex);
            infoWindow.Location = new Vector2(0, 0);
            // The info window covers this player's whole viewport.
            infoWindow.Size = new Vector2(
                Global.RenderWindow.GetViewport(_playerIndex).ActualWidth,
                Global.RenderWindow.GetViewport(_playerIndex).ActualHeight);

            // A font registered as HUDText must exist; Font.Parse provides one for a font marked
            // Global with that lookup name.
            global::GameFramework.GUI.Font plfont = Gui.Instance.Fonts["HUDText"];

            // The health, weapon and wall walk labels stack vertically at the window's top left.
            ListBox labelList = new ListBox("PlayerListBox" + _playerIndex);
            labelList.Fill = ListBox.Orientation.Vertical;
            labelList.Location = new Vector2(0, 0);
            infoWindow.AddElement(labelList);

            _hplabel = new Label("PlayerHPLabel" + _playerIndex, "Health : 0/0", plfont);
            _hplabel.Size = new Vector2(150f, 32f);
            labelList.AddElement(_hplabel);

            _weplabel = new Label("WeaponLabel"+_playerIndex, "Weapon : 0/0", plfont);
            _weplabel.Size = new Vector2(150f, 32f);
            labelList.AddElement(_weplabel);

            _wallwalklabel = new Label("WallWalkList" + _playerIndex, "Wall Walk Charge : 0/0", plfont);
            _wallwalklabel.Size = new Vector2(150f, 32f);
            labelList.AddElement(_wallwalklabel);

            _giftlabel = new Label("GiftLabel" + _playerIndex, "", plfont);
            // The gift message sits 10% in from the left and 75% of the way down the viewport.
            _giftlabel.Location = new Vector2(0.1f * infoWindow.Size.x, 0.75f * infoWindow.Size.y);
            infoWindow.AddElement(_giftlabel);

            _weaponslistbox = new ListBox("WeaponList" + _playerIndex);
            _weaponslistbox.Circular = true;
            _weaponslistbox.Fill = ListBox.Orientation.Horizontal;
            infoWindow.AddElement(_weaponslistbox);

            // The window is looked up by name in the GUI's table and left hidden. PlayState shows
            // it for player 0.
            Gui.Instance.Windows["PlayerInfoWindow" + _playerIndex].Hide();
        }
    }
}
}
