using System;
using System.IO;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameFramework.Tests
{
    /// <summary>
    /// Starts the game in this process once, as Program.Main does, in a fresh media folder and
    /// with no input, so that tests can drive its frames, states and singletons.
    /// </summary>
    static class Engine
    {
        private static readonly Lazy<bool> started = new Lazy<bool>(() =>
        {
            Directory.SetCurrentDirectory(Game.NewFolder());
            TextReader input = Console.In;
            Console.SetIn(new StringReader(""));
            typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            Console.SetIn(input);
            return true;
        });

        public static void Start()
        {
            bool ignored = started.Value;
        }

        /// <summary>Runs frames of the game loop.</summary>
        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Axiom.Core.Root.Instance.RenderOneFrame();
            }
        }
    }
}
