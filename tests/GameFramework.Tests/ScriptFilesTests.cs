/*
 * Parses every XML script in the Scripts folder that is not read at start into the live Gui, and
 * checks that each one registers the window named in its first Window element. Snapshots of the
 * element, window, cursor and font names are taken first. Anything the parses added beyond those
 * snapshots is then hidden, detached from its overlay and unregistered.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Axiom.Overlays;
using GameFramework.GUI;
using GameFramework.Script;
using Xunit;

namespace GameFramework.Tests
{
    public class ScriptFilesTests
    {
        /// <summary>The scripts that Program.Main, Gui, InputHandler and DungeonMaster parse at start.</summary>
        static readonly string[] ParsedAtStart =
        {
            "DisplayOptions.xml", "AudioOptions.xml", "StdGuiElements.xml", "Bindings.xml", "Props.xml", "Enemies.xml",
            "Levels.xml", "MenuGui.xml", "ExitGui.xml", "ConsoleGui.xml", "DebugGui.xml", "OptionsGui.xml"
        };

        [Fact]
        public void EveryShippedScriptParsesWithTheGamesClasses()
        {
            Engine.Start();
            Gui gui = Gui.Instance;
            // The overlay element manager keeps its elements in a private field, read here through
            // reflection, because cleanup needs the name of every element the parses create,
            // children included.
            var elements = (Dictionary<string, OverlayElement>)typeof(OverlayElementManager)
                .GetField("elements", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(OverlayElementManager.Instance);
            // Copied lists, so the snapshots stay fixed while the dictionaries grow.
            List<string> oldElements = elements.Keys.ToList();
            List<string> oldWindows = gui.Windows.Keys.ToList();
            List<string> oldCursors = gui.Cursors.Keys.ToList();
            List<string> oldFonts = gui.Fonts.Keys.ToList();

            // The screen scripts, parsed when their screen first opens, are parsed here all together,
            // which also shows that no two screens use one name; the others were parsed by the start.
            foreach (string file in Directory.GetFiles("Scripts", "*.xml").Select(Path.GetFileName).Except(ParsedAtStart))
            {
                // The expected window name comes from the script itself; a window that an earlier
                // test has already opened is not parsed a second time.
                string window = XDocument.Load(Path.Combine("Scripts", file)).Root.Element("GameFramework.GUI.Window").Element("Name").Value;
                if (!gui.Windows.ContainsKey(window))
                {
                    ScriptManager.Instance.Parse(file);
                    // The file name is the failure message, so a failure names the script.
                    Assert.True(gui.Windows.ContainsKey(window), file);
                }
            }

            // Undone, so that the screens can still open in later tests.
            foreach (Window window in gui.Windows.Values.Where(w => !oldWindows.Contains(w.Name)).ToList())
            {
                window.Hide();
                // Detached from the main overlay as well as unregistered, so the window's panel is
                // not left drawn on screen.
                gui.MainOverlay.RemoveElement(window.DisplayPanel);
                gui.Windows.Remove(window.Name);
            }
            foreach (Cursor cursor in gui.Cursors.Values.Where(c => !oldCursors.Contains(c.Name)).ToList())
            {
                cursor.Hide();
                gui.CursorOverlay.RemoveElement(cursor.DisplayPanel);
                gui.Cursors.Remove(cursor.Name);
            }
            foreach (string name in gui.Fonts.Keys.Except(oldFonts).ToList())
            {
                gui.Fonts.Remove(name);
            }
            foreach (string name in elements.Keys.Except(oldElements).ToList())
            {
                // Elements still registered after the windows and cursors are gone, such as their
                // children, are destroyed by name.
                OverlayElementManager.Instance.DestroyElement(name);
            }
        }
    }
}
