/*
 * Keeps a list of game states and switches the single active one by name. Leaving a state
 * unregisters it and then exits it; entering one registers it and then initialises it. After every
 * switch the machine locks itself, so later SetState calls do nothing until Locked is set back to
 * false.
 */
using System.Collections.Generic;

namespace GameFramework.States
{
    class GameStateMachine
    {
        private static GameStateMachine instance;
        private GameState CurrState;
        List<GameState> States;
        bool _lock = false;

        public static GameStateMachine Instance
        {
            get { return instance; }
        }

        internal GameStateMachine()
        {
            // Only the first machine becomes Instance and gets a state list.
            if(instance == null)
            {
                instance = this;
                States = new List<GameState>();
            }
        }

        public bool Locked
        {
            get { return _lock; }
            set { _lock = value; }
        }

        public bool SetState(string name)
        {
            if (_lock == false)
            {
                // Unregister and exit current state.
                if (CurrState != null)
                {
                    CurrState.Unregister();
                    // Unregister runs before Exit, and Register before Init below, so the outgoing
                    // state stops receiving events before teardown.
                    CurrState.Exit();
                }

                // Find new state, and register and init.
                CurrState = null;
                foreach (GameState g in States)
                {
                    if (g.Name == name)
                    {
                        CurrState = g;
                        break;
                    }
                }
                if (CurrState != null)
                {
                    CurrState.Register();
                    CurrState.Init();
                }

                _lock = true;
            }
            // While locked this reports whether any state is current, not whether the named one
            // was selected.
            return (CurrState != null);
        }

        public GameState Find(string name)
        {
            foreach (GameState g in States)
                if (g.Name == name)
                    return g;
            return null;
        }

        public void AddState(GameState g)
        {
            States.Add(g);
        }
    }
}
