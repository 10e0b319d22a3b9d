using System.Linq;
using Axiom.Core;

namespace GameFramework.States
{
    /// <summary>
    /// A Base class every State derives from
    /// </summary>
    class GameState
    {
        string _Name;

        /// <summary>
        /// True if the state is initialized
        /// </summary>
        protected bool initialized;

        /// <summary>
        /// Creates a new game state
        /// </summary>
        public GameState( string name )
        {
            _Name = name;
            initialized = false;
        }

        /// <summary>
        /// Returns the name of the Gamestate
        /// </summary>
        public string Name
        {
            get { return _Name; }
        }

        /// <summary>
        /// Iinitialization of the game state
        /// </summary>
        public virtual void Init()
        {
            // Overrides should call the base so initialized becomes true.
            initialized = true;
        }

        /// <summary>
        /// Deinitializaction of the gamestate
        /// </summary>
        public virtual void Exit()
        {
            
        }

        /// <summary>
        /// Main update method for game logic
        /// </summary>
        public virtual void Update( float timesincelast )
        {
            // Every frame's logic pass clears the state machine's lock, so an override that skips
            // base.Update leaves the machine locked.
            GameStateMachine.Instance.Locked = false;
        }

        /// <summary>
        /// Draw calls etc
        /// </summary>
        public virtual void UpdateDrawing()
        {
            
        }

        /// <summary>
        /// Registers the game state to a few root events
        /// </summary>
        public void Register()
        {
            // Register is not guarded, so calling it twice subscribes twice and runs Update and
            // UpdateDrawing twice per frame.
            Global.GameRoot.FrameStarted += new FrameEvent( FrameStarted );
            Global.GameRoot.FrameEnded += new FrameEvent( FrameEnded );
        }

        /// <summary>
        /// Performs a unregister of the state
        /// </summary>
        public void Unregister()
        {
            // Removing a new delegate works because delegate equality compares target and method,
            // so it matches the one added in Register for this same instance.
            Global.GameRoot.FrameStarted -= new FrameEvent( FrameStarted );
            Global.GameRoot.FrameEnded -= new FrameEvent( FrameEnded );
        }
        
        /// <summary>
        /// FrameStarted event. Calls updatelogic
        /// </summary>
        protected void FrameStarted( object source, FrameEventArgs e )
        {
            // Logic runs before drawing within each frame so that drawing sees the state as just
            // updated.
            Update( e.TimeSinceLastFrame );
            UpdateDrawing();
        }

        /// <summary>
        /// FrameEnded event.
        /// </summary>
        protected void FrameEnded( object source, FrameEventArgs e )
        {
        }

    }
}
