/*
 * Represents a game object as a pair of scene nodes, an optional mesh entity, a set of named
 * movements, blended animation layers and named particle systems. The constructor registers the
 * object with ObjectList first, because the id it gets back goes into every scene name the object
 * creates (nodes, entity, particle systems). The base node carries position, orientation and
 * scale, and the mesh node under it carries the model's offset. The node tree is only added to the
 * scene root when Attach is called. Each frame, PreUpdate advances the animation weights and
 * PostUpdate raises death once HP reaches zero.
 */
using System;
using System.Collections.Generic;
using Axiom.Core;
using Axiom.Math;
using Axiom.ParticleSystems;
using Axiom.Animating;
using GameFramework.Movement;
using GameFramework.Script;

namespace GameFramework.Objects
{
    class StdObject : ScriptElement
    {
        /// <summary>
        /// Wraps one AnimationState and fades its weight in and out. _timeToLive measures fade
        /// progress in seconds, from 0 up to _transitionTime, and the weight is a smoothed ratio of
        /// the two.
        /// </summary>
        public class Animation
        {
            public Animation(AnimationState state)
            {
                _state = state;
                // A new layer starts inactive, non-base and non-looping at playrate 1, so it
                // contributes no weight until SetAnimation initializes it again.
                Initialize(1, false, false, false);
            }
            /// <summary>
            /// Smoothstep curve 3x²−2x³: it maps 0 to 0, 0.5 to 0.5 and 1 to 1, with zero slope at
            /// both ends, so fades start and stop gently.
            /// </summary>
            protected float SimpleSpline(float value)
            {
                float valSquared = value * value;
                return (3 * valSquared) - (2 * valSquared * value);
            }
            /// <summary>
            /// Trapezoid that rises over the first offset fraction, stays at 1, then falls over the
            /// last offset fraction. For example, with offset 0.1, value 0.05 gives 0.5, 0.5 gives
            /// 1 and 0.95 gives 0.5. Offset must be non-zero.
            /// </summary>
            protected float LineInOut(float value, float offset)
            {
                if (value < offset)
                    return value / offset;
                if (value > (1 - offset))
                    return (1 - value) / offset;
                return 1;
            }
            protected float SimpleSplineInOut(float value, float offset)
            {
                return SimpleSpline(LineInOut(value, offset));
            }
            public void Initialize(float playrate, bool isActive, bool isBaseAnimation, bool isLooping)
            {
                _isActive = isActive;
                _state.Loop = isLooping;
                _state.IsEnabled = true;
                _state.Time = 0;
                _state.Weight = 0;
                _playrate = playrate;
                _transitionTime = 0.4f;
                // A clip shorter than the default 0.4 s fade uses its whole length as the fade
                // time instead.
                _transitionTime = (_transitionTime > _state.Length) ? _state.Length : _transitionTime;
                _timeToLive = 0.0f;
                _isBaseAnimation = isBaseAnimation;
                // Non-looping clips halve the fade so that both the fade-in and the fade-out fit
                // inside one play. A 2 s gesture therefore gets a 0.2 s fade at each end.
                _transitionTime /= (isLooping ? 1 : 2);
            }
            /// <summary>
            /// Advances the clip, then recomputes _timeToLive in one of three ways. Active base
            /// layers fade in by accumulating elapsed time. Active gestures take their fade from
            /// their position within the clip. Inactive layers fade out by subtracting elapsed
            /// time. Disabled layers are skipped entirely.
            /// </summary>
            public void Update(float timeSinceLast)
            {
                if (!IsEnabled)
                    return;
                _state.AddTime(_playrate * timeSinceLast);
                if (IsActive)
                {
                    if (_isBaseAnimation)
                    {
                        // Once the fade is within 1% of full, accumulation stops. The clamp below
                        // keeps _timeToLive from overshooting _transitionTime.
                        if (_timeToLive / _transitionTime < 0.99f)
                        {
                            _timeToLive += timeSinceLast;
                            _timeToLive = (_timeToLive > _transitionTime) ? _transitionTime : _timeToLive;
                        }
                    }
                    else
                    {
                        float oldTimeToLive = _timeToLive;
                        // Example: Length 2, transition 0.2 and Time 1.9 give LineInOut(0.95, 0.1)
                        // = 0.5, so _timeToLive is 0.1 and the weight is SimpleSpline(0.5) = 0.5.
                        _timeToLive = LineInOut(Time / Length, _transitionTime / Length) * _transitionTime;
                        // The value also sits near zero at the very start of the clip. Requiring
                        // it to have dropped since the last frame limits the self-disable to the
                        // fade-out at the end of the gesture.
                        if (_timeToLive < oldTimeToLive && _timeToLive < 0.01f)
                        {
                            _timeToLive = 0;
                            IsEnabled = false;
                            IsActive = false;
                        }
                    }
                }
                else
                {
                    // A deactivated layer keeps playing while its weight drains. It is disabled
                    // once the remaining fade falls under 0.01 s, and SetAnimation then restarts
                    // it from time 0.
                    _timeToLive -= timeSinceLast;
                    if (_timeToLive < 0.01f)
                    {
                        _timeToLive = 0;
                        IsEnabled = false;
                    }
                }
                // Base layers peak at weight 0.5 while gestures peak at 1, so a gesture dominates
                // a base animation it overlaps.
                Weight = SimpleSpline(_timeToLive / _transitionTime);
                Weight = Weight / (_isBaseAnimation ? 2 : 1);
            }
            public bool IsEnabled
            {
                get { return _state.IsEnabled; }
                set { _state.IsEnabled = value; }
            }
            public float Length
            {
                get { return _state.Length; }
            }
            public bool Loop
            {
                get { return _state.Loop; }
                set { _state.Loop = value; }
            }
            public string Name
            {
                get { return _state.Name; }
            }
            public float Time
            {
                get { return _state.Time; }
            }
            public float Weight
            {
                get { return _state.Weight; }
                set { _state.Weight = value; }
            }
            public float Playrate
            {
                set { _playrate = value; }
                get { return _playrate; }
            }
            public float TransitionTime
            {
                get { return _transitionTime; }
                set { _transitionTime = value; }
            }
            public float TimeToLive
            {
                get { return _timeToLive; }
                set { _timeToLive = value; }
            }
            public bool IsActive
            {
                get { return _isActive; }
                set { _isActive = value; }
            }
            public bool IsBaseAnimation
            {
                get { return _isBaseAnimation; }
                set { _isBaseAnimation = value; }
            }

            private AnimationState _state;
            private float _playrate;
            private float _transitionTime;
            private float _timeToLive;
            private bool _isActive;
            private bool _isBaseAnimation;
        }


        public StdObject(Vector3 pos, Vector3 vel, Quaternion orientation, StdObject owner)
        {
            // The id must come first because the node names below are built from it.
            _id = ObjectList.Instance.AddObject(this);
            SceneManager scene = Global.GameRoot.SceneManagers.GetSceneManager(SceneType.Generic);

            _baseNode = scene.CreateSceneNode("ObjectBaseNode" + _id);
            _baseNode.Position = Vector3.Zero;
            _baseNode.Orientation = Quaternion.Identity;

            _meshNode = scene.CreateSceneNode("ObjectMeshNode" + _id);
            _meshNode.Position = Vector3.Zero;
            _meshNode.Orientation = Quaternion.Identity;
            _baseNode.AddChild(_meshNode);

            _entity = null;
            // Hidden until SetModel supplies an entity. IsVisible cannot become true without a
            // model anyway.
            IsVisible = false;

            _movements = new Dictionary<string,BaseMovement>();
            // A "none" movement is registered and selected up front, so _movement always has a
            // value that SetMovement can deactivate.
            _movement = new NoMovement("none", this);
            AddMovement(_movement);

            _animLayers = new Dictionary<string,Animation>();
            _particles = new Dictionary<string,ParticleSystem>();

            _isAwake = true;
            _damage = 0;
            _team = "none";
            _onGround = false;

            _owner = owner;

            // These setters write through to the base node (position, orientation) or the _vel
            // field, so the nodes must already exist here.
            Position = pos;
            Velocity = vel;
            Orientation = orientation;
            Initialize();
        }
        public StdObject(Vector3 pos, Vector3 vel, Quaternion orientation)
            : this(pos, vel, orientation, null)
        { }
        public StdObject()
            : this(Vector3.Zero, Vector3.Zero, Quaternion.Identity)
        { }
        ~StdObject()
        {
            // Takes the base node back off the scene root when the object is finalized.
            Detach();
        }

        // Object Creation and Destruction
        virtual protected void Initialize()
        { }
        virtual public void Delete()
        {
            // Only unregisters from ObjectList and leaves the scene nodes where they are.
            ObjectList.Instance.DeleteObject(this);
        }
        public void Attach()
        {
            // The object's nodes are not part of the rendered scene graph until this is called.
            Root.Instance.SceneManager.RootSceneNode.AddChild(_baseNode);
        }
        public void Detach()
        {
            Root.Instance.SceneManager.RootSceneNode.RemoveChild(_baseNode);
        }

        // Properties
        virtual public Vector3 Position
        {
            get { return _baseNode.Position; }
            set { _baseNode.Position = value; }
        }
        virtual public Vector3 Velocity
        {
            get { return _vel; }
            set { _vel = value; }
        }
        virtual public Quaternion Orientation
        {
            get { return _baseNode.Orientation; }
            set { _baseNode.Orientation = value; }
        }
        virtual public Vector3 Scale
        {
            get { return _baseNode.ScaleFactor; }
            set { _baseNode.ScaleFactor = value; }
        }
        public BaseMovement Movement
        {
            get { return _movement; }
        }
        virtual public AxisAlignedBox BoundingBox
        {
            get
            {
                // Returns the mesh node's world-space box, or null when no model is set.
                return (HasModel ? _meshNode.WorldAABB : null);
            }
        }
        public StdObject Owner
        {
            get { return _owner; }
        }
        public StdObject LastHitBy
        {
            get { return _lastHit; }
            set { _lastHit = value; }
        }
        public bool IsDead
        {
            get { return _isDead; }
            set { _isDead = value; }
        }
        public bool OnGround
        {
            get { return _onGround; }
            set { _onGround = value; }
        }
        public bool IsAwake
        {
            get { return _isAwake; }
        }
        public bool IsVisible
        {
            get { return _baseNode.Visible && _meshNode.Visible; }
            // Showing the object only works with a model, and both nodes are always switched
            // together.
            set { _baseNode.Visible = _meshNode.Visible = (value && HasModel); }
        }
        public bool HasModel
        {
            get { return (_entity != null); }
        }
        virtual public bool IsPlayer
        {
            get { return false; }
        }
        public int Damage
        {
            get { return _damage; }
            set { _damage = value; }
        }
        public int HP
        {
            get { return _hp; }
            // Clamped at 0, so large damage never drives HP negative, and PostUpdate only needs to
            // test for <= 0.
            set { _hp = Math.Max(0, value); }
        }
        public string Team
        {
            get { return _team; }
            set { _team = value; }
        }
        virtual public bool IsCollideable
        {
            get { return _collideable; }
            set { _collideable = value; }
        }

        // Animations, Models, and Particles
        public bool SetModel(string mesh)
        {
            return SetModel(mesh, Vector3.Zero, Quaternion.Identity);
        }
        public bool SetModel(string mesh, Vector3 offset)
        {
            return SetModel(mesh, offset, Quaternion.Identity);
        }
        /// <summary>
        /// Returns false if a model is already set, so ResetModel must be called before changing
        /// it. The entity is named by id, which gives one entity per object.
        /// </summary>
        public bool SetModel(string mesh, Vector3 offset, Quaternion orientation)
        {
            if (_entity != null)
                return false;
            SceneManager scene = Global.GameRoot.SceneManagers.GetSceneManager(SceneType.Generic);

            _entity = scene.CreateEntity("ObjectEntity" + _id, mesh);
            _meshNode.AttachObject(_entity);
            _meshNode.Position = offset;
            _meshNode.Orientation = orientation;

            IsVisible = true;

            return true;
        }
        public void ResetModel()
        {
            // The animation layers wrap the removed entity's states, so they are dropped together
            // with it.
            _meshNode.RemoveAllChildren();
            SceneManager scene = Global.GameRoot.SceneManagers.GetSceneManager(SceneType.Generic);
            scene.RemoveEntity("ObjectEntity" + _id);
            _entity = null;
            _animLayers.Clear();
        }
        public void SetBounds(Vector3 min, Vector3 max)
        {
            // Has no effect until a model is set.
            if (_entity != null)
            {
                _entity.Mesh.BoundingBox = new AxisAlignedBox(min, max);
            }
        }
        public bool ShowBoundingBox
        {
            get { return _meshNode.ShowBoundingBox; }
            set { _meshNode.ShowBoundingBox = value; }
        }
        /// <summary>
        /// Repeated calls with the same name return the existing system and ignore the template.
        /// For example, name "smoke" on object 5 creates system "ObjectParticleSystemsmoke5" on
        /// child node "ObjectParticleNodesmoke5".
        /// </summary>
        public ParticleSystem CreateParticleSystem(string name, string template)
        {
            if (_particles.ContainsKey(name))
                return _particles[name];
            ParticleSystem ps = ParticleSystemManager.Instance.CreateSystem("ObjectParticleSystem" + name + _id, template);
            SceneNode node = _baseNode.CreateChild("ObjectParticleNode" + name + _id) as SceneNode;
            node.AttachObject(ps);
            _particles.Add(name, ps);
            return ps;
        }
        public ParticleSystem GetParticleSystem(string name)
        {
            if (_particles.ContainsKey(name))
                return _particles[name];
            return null;
        }
        public void DeleteParticleSystem(string name)
        {
            // Finds the child node by the generated name. The break is required because the
            // Children collection is modified inside the foreach. An unknown name does nothing.
            foreach (SceneNode node in _baseNode.Children)
            {
                if (node.Name == ("ObjectParticleNode" + name + _id))
                {
                    _baseNode.Children.Remove(node);
                    _particles.Remove(name);
                    ParticleSystemManager.Instance.RemoveSystem("ObjectParticleSystem" + name + _id);
                    break;
                }
            }
        }

        // Movement
        public bool AddMovement(BaseMovement movement)
        {
            // The first movement registered under a name wins, and later duplicates are rejected.
            if (_movements.ContainsKey(movement.Name))
                return false;
            _movements.Add(movement.Name, movement);
            return true;
        }
        public bool SetMovement(string name)
        {
            if (!_movements.ContainsKey(name))
                return false;
            // Selecting the current movement again deactivates and then reactivates it.
            _movement.Deactivate();
            _movement = _movements[name];
            _movement.Activate();
            return true;
        }
        public bool HasMovement(string name)
        {
            return _movements.ContainsKey(name);
        }
        public BaseMovement GetMovement(string name)
        {
            return (HasMovement(name) ? _movements[name] : null);
        }

        /// <summary>
        /// Handles three cases. An already-active layer only gets its playrate and looping changed.
        /// An inactive layer that is fully faded out restarts from time 0, while one still fading
        /// out is reactivated in place, so its weight climbs back from its current value. An
        /// unknown name is looked up on the entity. Returns false when there is no model or no such
        /// animation state.
        /// </summary>
        private bool SetAnimation(string name, float playrate, bool looping, bool baseAnimation)
        {
            if (_animLayers.ContainsKey(name))
            {
                Animation animState = _animLayers[name];
                if (animState.IsActive)
                {
                    animState.Playrate = playrate;
                    animState.Loop = looping;
                }
                else
                {
                    // Other layers of the same kind are only marked inactive, so they fade out in
                    // Update instead of cutting off.
                    ClearActiveAnimations(baseAnimation);
                    if (!animState.IsEnabled)
                    {
                        animState.Initialize(playrate, true, baseAnimation, looping);
                    }
                    else
                    {
                        animState.IsActive = true;
                        animState.IsBaseAnimation = baseAnimation;
                        animState.Playrate = playrate;
                        animState.Loop = looping;
                    }
                }
            }
            else if (HasModel)
            {
                AnimationState state = _entity.GetAnimationState(name);
                if (state != null)
                {
                    Animation animState = new Animation(state);
                    _animLayers.Add(name, animState);
                    ClearActiveAnimations(baseAnimation);
                    animState.Initialize(playrate, true, baseAnimation, looping);
                }
                else
                    return false;
            }
            else
                return false;
            return true;
        }
        public bool SetBaseAnimation(string name, float playrate, bool looping)
        {
            return SetAnimation(name, playrate, looping, true);
        }
        public bool SetGestureAnimation(string name, float playrate)
        {
            // Gestures never loop, so each one fades itself out and disables itself at the end of
            // its clip.
            return SetAnimation(name, playrate, false, false);
        }
        /// <summary>
        /// Only touches layers of the requested kind, which lets one base animation and one gesture
        /// blend at the same time.
        /// </summary>
        private void ClearActiveAnimations(bool baseAnimation)
        {
            foreach (Animation animState in _animLayers.Values)
            {
                if (animState.IsBaseAnimation == baseAnimation)
                {
                    animState.IsActive = false;
                }
            }
        }
        public void ClearActiveBaseAnimations()
        {
            ClearActiveAnimations(true);
        }
        public void ClearActiveGestureAnimations()
        {
            ClearActiveAnimations(false);
        }

        virtual public void Wake()
        {
            // Wake and Sleep only set the flag that IsAwake reports.
            _isAwake = true;
        }
        virtual public void Sleep()
        {
            _isAwake = false;
        }
        virtual public void InflictDamage(int damage, StdObject inflictor)
        {
            // Only records the hit and lowers HP. Death is raised later, in PostUpdate.
            _lastHit = inflictor;
            HP -= damage;
        }
        virtual public void ObjectDeath()
        {
            // Death handlers run before _isDead is set, so IsDead still reads false inside them.
            if (OnDeath != null)
            {
                OnDeath();
            }
            _isDead = true;
        }
        public void RegisterDeathEvent(OnDeathEvent deathEvent)
        {
            // Handlers are combined, so each registered handler runs on death.
            OnDeath += deathEvent;
        }
        virtual public void Collided(StdObject obj, float timeSinceLast) { }
        virtual public void WorldCollided(float timeSinceLast) { }

        virtual public void PreUpdate(float timeSinceLast)
        {
            // Animations advance only while the object is visible. A hidden object's layers keep
            // their time and fade state until it is shown again.
            if (IsVisible)
            {
                foreach (Animation animState in _animLayers.Values)
                {
                    animState.Update(timeSinceLast);
                }
            }
        }
        virtual public void PostUpdate(float timeSinceLast)
        {
            // The _isDead check makes death fire once. Setting IsDead to true directly suppresses
            // the death handlers.
            if (!_isDead && HP <= 0)
            {
                ObjectDeath();
            }
        }

        public OnDeathEvent OnDeath;

        /// <summary>
        /// The base node holds the object's transform. The mesh node is its child and holds the
        /// model offset, and particle nodes hang off the base node.
        /// </summary>
        private SceneNode _baseNode;
        private SceneNode _meshNode;
        private Axiom.Core.Entity _entity;

        private Vector3 _vel;

        private BaseMovement _movement;
        private Dictionary<string, BaseMovement> _movements;
        private Dictionary<string, Animation> _animLayers;
        private Dictionary<string, ParticleSystem> _particles;

        /// <summary>
        /// Assigned by ObjectList and appended to every scene name this object creates.
        /// </summary>
        private ulong _id;
        private StdObject _owner;
        private bool _isDead;
        private bool _onGround;
        private bool _isAwake;
        private int _damage;
        private int _hp;
        private string _team;
        private StdObject _lastHit;
        /// <summary>
        /// Objects take part in collisions unless a subclass or caller turns this off.
        /// </summary>
        private bool _collideable = true;
    }
}
