/*
 * Checks three things about the script layer after Engine.Start. First, the GUI XML has been
 * parsed into registered windows. Second, parsing a further script file adds its prop, enemy and
 * level items to the lists already loaded. Third, Evaluate runs a single line or a .py file and
 * returns its output lines. The singletons are shared between tests, so the second and third tests
 * remove what they add and put the debug variable back.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameFramework.DungeonMasterMachine;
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
            // The variables are read back as boxed ints, and the window's size must equal them,
            // showing the names in the size element were looked up rather than parsed as numbers.
            Assert.Equal((int)variables["WindowWidth"], exit.Size.x);
            Assert.Equal((int)variables["WindowHeight"], exit.Size.y);

            // Find looks up a descendant by name; below, a slash path reaches a label nested
            // inside the Quit button.
            ListBox box = (ListBox)exit.Find("ExitBox");
            Assert.Equal(new[] { "QuitButton", "CancelButton" }, box.Children.Select(e => e.Name));
            Assert.IsType<Button>(box.Children[0]);
            Assert.Equal("Quit", box.Children[0].Find("Exit/QuitLabel").Text);
            // The selected entry is the second child, Cancel, not the first.
            Assert.Equal("CancelButton", box.SelectedName);
        }

        [Fact]
        public void ASecondPropEnemyOrLevelListAddsToTheFirst()
        {
            Engine.Start();
            // The script goes into the Scripts folder while Parse is given only the file name, and
            // it is deleted right after parsing so the folder is left as it was.
            string file = Path.Combine("Scripts", "MoreLevels.xml");
            // Element names are full type names: each Info element holds Item elements, and an
            // element nested in an item names the object type built for it, such as a Tree or a
            // BeetleAgent.
            File.WriteAllText(file, "<Script>"
                + "<GameFramework.DungeonMasterMachine.PropInfo><GameFramework.DungeonMasterMachine.PropInfoItem><Name>TestTree</Name>"
                + "<GameFramework.Objects.Props.Tree><MeshID>0</MeshID></GameFramework.Objects.Props.Tree></GameFramework.DungeonMasterMachine.PropInfoItem></GameFramework.DungeonMasterMachine.PropInfo>"
                + "<GameFramework.DungeonMasterMachine.EnemyInfo><GameFramework.DungeonMasterMachine.EnemyInfoItem><Name>TestBeetle</Name>"
                + "<GameFramework.Objects.Agents.BeetleAgent><HP>1</HP></GameFramework.Objects.Agents.BeetleAgent></GameFramework.DungeonMasterMachine.EnemyInfoItem></GameFramework.DungeonMasterMachine.EnemyInfo>"
                + "<GameFramework.DungeonMasterMachine.LevelInfo><GameFramework.DungeonMasterMachine.LevelInfoItem><Level>99</Level><LevelName>TestLevel</LevelName>"
                + "<Terrain>Arena.vox</Terrain></GameFramework.DungeonMasterMachine.LevelInfoItem></GameFramework.DungeonMasterMachine.LevelInfo></Script>");

            ScriptManager.Instance.Parse("MoreLevels.xml");
            File.Delete(file);

            // Remove returning true shows the item was added under its Name, and removing it keeps
            // the shared lists as they were for other tests.
            Assert.True(PropInfo.Instance.Items.Remove("TestTree"));
            Assert.True(EnemyInfo.Instance.Items.Remove("TestBeetle"));
            // A level item is indexed twice, by its Level number and by its LevelName, and both
            // entries must be the same object; both are removed afterwards.
            Assert.Same(LevelInfo.Instance.Items[99], LevelInfo.Instance.ItemNames["TestLevel"]);
            LevelInfo.Instance.Items.Remove(99);
            LevelInfo.Instance.ItemNames.Remove("TestLevel");
        }

        [Fact]
        public void EvaluateEchoesAValueReturnsTheErrorOfABadLineAndRunsPyFiles()
        {
            Engine.Start();
            ScriptManager scripts = ScriptManager.Instance;
            object debug;
            // The debug variable, if any, is kept so it can be restored at the end.
            bool hadDebug = scripts.Variables.TryGetValue("debug", out debug);

            // The value of an expression comes back as text, one array element per output line.
            Assert.Equal(new[] { "3" }, scripts.Evaluate("1+2"));
            // A failing line does not throw; its error text, which names the unknown identifier,
            // is the single line returned.
            Assert.Contains("nosuchname", Assert.Single(scripts.Evaluate("nosuchname + 1")));
            Assert.Empty(scripts.Evaluate("DefaultConsoleCommands.py"));
            Assert.Equal(new[] { "debug window on" }, scripts.Evaluate("debugon()"));
            // debugon sets the debug variable to true as well as printing its message.
            bool set = (bool)scripts.Variables["debug"];

            // The assertion on set comes after the restore, so a failure still leaves debug as it
            // was.
            scripts.Variables.Remove("debug");
            if (hadDebug)
            {
                scripts.Variables["debug"] = debug;
            }
            Assert.True(set);
        }
    }
}
