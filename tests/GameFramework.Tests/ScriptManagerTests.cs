using System.Collections.Generic;
using System.Linq;
using GameFramework.GUI;
using GameFramework.Script;
using Xunit;

namespace GameFramework.Tests
{
    public class ScriptManagerTests
    {
        [Fact]
        public void AGuiScriptParsesIntoRegisteredWindowsWithNestedElementsSizedFromVariables()
        {
            Engine.Start();
            Dictionary<string, object> variables = ScriptManager.Instance.Variables;

            // ExitGui.xml, parsed at start: <Size>WindowWidth WindowHeight</Size>.
            Window exit = Gui.Instance.Windows["ExitWindow"];
            Assert.Equal((int)variables["WindowWidth"], exit.Size.x);
            Assert.Equal((int)variables["WindowHeight"], exit.Size.y);

            ListBox box = (ListBox)exit.Find("ExitBox");
            Assert.Equal(new[] { "QuitButton", "CancelButton" }, box.Children.Select(e => e.Name));
            Assert.IsType<Button>(box.Children[0]);
            Assert.Equal("Quit", box.Children[0].Find("Exit/QuitLabel").Text);
        }

        [Fact]
        public void EvaluateEchoesAValueReturnsTheErrorOfABadLineAndRunsPyFiles()
        {
            Engine.Start();
            ScriptManager scripts = ScriptManager.Instance;
            object debug;
            bool hadDebug = scripts.Variables.TryGetValue("debug", out debug);

            Assert.Equal(new[] { "3" }, scripts.Evaluate("1+2"));
            Assert.Contains("nosuchname", Assert.Single(scripts.Evaluate("nosuchname + 1")));
            Assert.Empty(scripts.Evaluate("DefaultConsoleCommands.py"));
            Assert.Equal(new[] { "debug window on" }, scripts.Evaluate("debugon()"));
            bool set = (bool)scripts.Variables["debug"];

            scripts.Variables.Remove("debug");
            if (hadDebug)
            {
                scripts.Variables["debug"] = debug;
            }
            Assert.True(set);
        }
    }
}
