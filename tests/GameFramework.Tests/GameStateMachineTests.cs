/*
 * Counts each Init, Update and Exit on a state that then defers to the base class, and drives the
 * shared state machine through the engine's frames. The test checks that a switch made while the
 * machine is locked is dropped, that three frames update the current state three times and unlock
 * the machine, and that a later switch exits the old state and updates only the new one.
 */
using GameFramework.States;
using Xunit;

namespace GameFramework.Tests
{
    public class GameStateMachineTests
    {
        class CountingState : GameState
        {
            public int Inits, Updates, Exits;

            public CountingState(string name) : base(name) { }

            public override void Init()
            {
                Inits++;
                base.Init();
            }

            public override void Update(float timesincelast)
            {
                Updates++;
                base.Update(timesincelast);
            }

            public override void Exit()
            {
                Exits++;
                base.Exit();
            }
        }

        [Fact]
        public void SetStateInitsTheStateWhichThenUpdatesEachFrameAndUnlocksTheMachine()
        {
            Engine.Start();
            GameStateMachine machine = GameStateMachine.Instance;
            CountingState first = new CountingState("CountingFirst");
            CountingState second = new CountingState("CountingSecond");
            machine.AddState(first);
            machine.AddState(second);
            // The machine is the shared Instance, so its lock is cleared here whatever an earlier
            // test left.
            machine.Locked = false;

            Assert.True(machine.SetState("CountingFirst"));
            Assert.True(machine.Locked);
            // The machine is locked by now, so this switch is expected to be ignored: second never
            // gets an Init.
            machine.SetState("CountingSecond");
            Engine.Frames(3);

            Assert.Equal(1, first.Inits);
            Assert.Equal(0, second.Inits);
            Assert.Equal(3, first.Updates);
            Assert.False(machine.Locked);
            Assert.True(machine.SetState("CountingSecond"));
            Engine.Frames(1);
            Assert.Equal(1, first.Exits);
            // Still 3: once switched out, first is no longer updated.
            Assert.Equal(3, first.Updates);
            Assert.Equal(1, second.Updates);
        }
    }
}
