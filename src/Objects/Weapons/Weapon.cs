/*
 * Base for tools an Agent holds. The constructor registers a "relative" movement with zero offset,
 * makes it active and turns off collision. Primary and Secondary play their configured sound
 * unless it is "none"; subclasses call them before their own work. The release hooks do nothing
 * here. Equip wakes and shows the tool, and Unequip puts it to sleep and hides it.
 */
using GameFramework.Objects.Agents;
using GameFramework.GUI;
using Axiom.Math;
using GameFramework.Movement;
using GameFramework.Sound;

namespace GameFramework.Objects.Weapons
{
    abstract class Weapon : StdObject
    {
        private string _name;
        private string _primarySound;
        private string _secondarySound;
        public Label _weplabel;
        /// <summary>
        /// Icon material; subclasses set it in their constructors, e.g. TreePlacer.
        /// </summary>
        protected string _matname;
        /// <summary>
        /// Defaults to 7; only stored and exposed here.
        /// </summary>
        protected int _toolSize = 7;

        public Weapon(string name, Agent owner)
            : base(Vector3.Zero, Vector3.Zero, Quaternion.Identity, owner)
        {
            _name = name;
            // "none" marks no sound, so both actions start silent until the properties are set.
            _primarySound = _secondarySound = "none";
            AddMovement(new RelativeMovement("relative", this, Vector3.Zero));
            SetMovement("relative");
            IsCollideable = false;
        }
        public string Name
        {
            get { return _name; }
        }
        public string PrimarySound
        {
            get
            {
                return _primarySound;
            }
            set
            {
                _primarySound = value;
            }
        }

        public string SecondarySound
        {
            get
            {
                return _secondarySound;
            }
            set
            {
                _secondarySound = value;
            }
        }
        public string MaterialName
        {
            get
            {
                return _matname;
            }
            set
            {
                _matname = value;
            }
        }
        public int ToolSize
        {
            get
            {
                return _toolSize;
            }
            set
            {
                _toolSize = value;
            }
        }
        public virtual void Primary(float timeSinceLast)
        {
            // Adding a unique name gives each play its own sound name, so repeated shots don't
            // reuse one.
            if (_primarySound != "none")
            {
                SoundManager.Instance.PlaySound(_primarySound, _primarySound + Global.GetUniqueName());
            }
        }

        /// <summary>
        /// Empty hook for subclasses that act on release.
        /// </summary>
        public virtual void PrimaryRelease(float timeSinceLast)
        {

        }

        public virtual void Secondary(float timeSinceLast)
        {
            if (_secondarySound != "none")
            {
                SoundManager.Instance.PlaySound(_secondarySound, _secondarySound + Global.GetUniqueName());
            }
        }
        public virtual void SecondaryRelease(float timeSinceLast)
        {

        }
        /// <summary>
        /// Pairs with Unequip: Wake and IsVisible are set together so a held tool is both running
        /// and shown.
        /// </summary>
        public virtual void Equip()
        {
            Wake();
            IsVisible = true;
        }

        public virtual void Unequip()
        {
            Sleep();
            IsVisible = false;
        }
    }
}
