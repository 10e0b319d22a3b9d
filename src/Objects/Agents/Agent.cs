/*
 * Base for characters. It adds to StdObject a name-keyed weapon inventory with one equipped
 * weapon, an eye position and direction derived from orientation, and a hit-point maximum and
 * experience that are clamped at zero. AddWeapon stores a weapon asleep and hidden, and
 * EquipWeapon then unequips the current weapon and equips the chosen one.
 */
using System;
using System.Collections.Generic;
using Axiom.Overlays;
using Axiom.Overlays.Elements;
using Axiom.Math;
using GameFramework.GUI;
using GameFramework.Settings;
using GameFramework.Objects.Props;
using GameFramework.Objects.Weapons;

namespace GameFramework.Objects.Agents
{
    abstract class Agent : StdObject
    {
        private Weapon _weapon;
        /// <summary>
        /// Keyed by Weapon.Name, so each name holds one weapon.
        /// </summary>
        protected Dictionary<String, Weapon> _weapons = new Dictionary<String, Weapon>();  

        private int _hpmax;
        private int _exp;
        private Vector3 _eyeOffset = Vector3.Zero;

        private int _strength = 1;
        private int _intelligence = 1;

        private Quaternion _coordFrame = Quaternion.Identity;

        private String agenttypename = "";

        public Agent() { }

        public Agent(Vector3 pos, Vector3 vel, Quaternion orientation) :
            base(pos, vel, orientation)
        { }

        public Agent(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner) :
            base(pos, vel, orientation, owner)
        { }

        public String AgentTypeName
        {
            get { return agenttypename; }
            set { agenttypename = value; }
        }

        public Vector3 EyeOffset
        {
            get { return _eyeOffset; }
            set { _eyeOffset = value; }
        }

        public Vector3 EyePosition
        {
            get 
            {
                Vector3 xAxis, yAxis, zAxis;
                Orientation.ToAxes(out xAxis, out yAxis, out zAxis);
                // The eye offset is read in the agent's local axes; with identity orientation and
                // offset (0,2,0), the eye sits 2 units above Position along world Y.
                return Position + xAxis * _eyeOffset[0] + yAxis * _eyeOffset[1] + zAxis * _eyeOffset[2];
            }
        }

        public virtual Vector3 EyeDirection
        {
            // Uses the X axis of EyeAngles, so subclasses that override EyeAngles also change this
            // direction.
            get { return EyeAngles.XAxis; }
        }

        public virtual Quaternion EyeAngles
        {
            get { return Orientation; }
        }

        public Weapon Weapon
        {
            get { return _weapon; }
        }

        public List<Weapon> WeaponsList
        {
            // Builds a new list on each call, so changing it leaves the inventory untouched.
            get { return new List<Weapon>(_weapons.Values); }
        }

        public int HPMax
        {
            get { return _hpmax; }
            // Negative values are stored as 0; for example, -5 becomes 0.
            set { _hpmax = Math.Max(0, value); }
        }

        public int Experience
        {
            get { return _exp; }
            set { _exp = Math.Max(0, value); }
        }

        public virtual int Strength
        {
            get { return _strength; }
            set { _strength = value; }
        }

        public virtual int Intelligence
        {
            get { return _intelligence; }
            set { _intelligence = value; }
        }

        public Quaternion CoordinateFrame
        {
            get { return _coordFrame; }
            set { _coordFrame = value; }
        }

        public virtual Boolean EquipWeapon(String name)
        {
            // An unknown name returns false and leaves the current weapon equipped. The name that
            // is already equipped returns true without calling Equip again.
            if (!_weapons.ContainsKey(name))
                return false;
            if (_weapon != null && _weapon.Name == name)
                return true;
            if (_weapon != null)
                _weapon.Unequip();
            _weapon = _weapons[name];
            _weapon.Equip();
            return true;
        }

        public virtual Boolean AddWeapon(Weapons.Weapon weapon)
        {
            // A weapon whose name is already taken is refused and left as it was.
            if (_weapons.ContainsKey(weapon.Name))
                return false;
            weapon.Sleep();
            weapon.IsVisible = false;
            _weapons.Add(weapon.Name, weapon);
            return true;
        }

        /// <summary>
        /// Does nothing here; subclasses decide what a gift string means.
        /// </summary>
        public virtual void ReceiveGift(String gift) { }
    }
}
