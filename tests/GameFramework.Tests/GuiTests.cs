/*
 * Drives GUI elements by calling their handlers directly, with no input devices involved. A list
 * box shows a window of three of its eight items, and the test checks which item panels are
 * visible as the selection moves. Two text boxes are both handed every synthetic click and key
 * press, so each must decide for itself whether it has the focus.
 */
using System;
using System.Linq;
using Axiom.Input;
using Axiom.Math;
using GameFramework.GUI;
using Xunit;

namespace GameFramework.Tests
{
    public class GuiTests
    {
        [Fact]
        public void AWindowedListShowsItsSelectionWhereverItIsSetOrStepped()
        {
            Engine.Start();
            ListBox list = new ListBox("GuiTests/List");
            for (int i = 0; i < 8; i++)
            {
                Button item = new Button("GuiTests/Item" + i);
                item.Size = new Vector2(10, 10);
                list.AddElement(item);
            }
            list.ViewableItems = 3;
            // An item counts as shown when its own display panel is visible.
            Func<int, bool> shown = i => list.Children[i].DisplayPanel.IsVisible;

            // Just past the window, then far past it: the window ends on the selection.
            list.SelectedIndex = 3;
            // The window was items 0 to 2, so selecting 3 moves it on by one, to 1 to 3.
            Assert.True(shown(3) && !shown(0));
            list.SelectedIndex = 7;
            // Window 5 to 7, ending on the selection.
            Assert.True(shown(5) && shown(7) && !shown(4));
            // Up from the first item shown: the window starts on the one above the selection.
            list.SelectedIndex = 5;
            list.PreviousElement();
            // The window is 5 to 7 and the selection steps from 5 to 4, so the window moves to 3
            // to 5.
            Assert.True(shown(3) && shown(4) && !shown(6));
            // Clearing the selection leaves a whole window.
            list.SelectedIndex = -1;
            list.Show();
            Assert.Equal(3, list.Children.Count(e => e.DisplayPanel.IsVisible));
            list.Hide();
        }

        [Fact]
        public void TypingGoesToTheTextBoxLastClickedAndBackspaceTakesBackItsLastCharacter()
        {
            Engine.Start();
            Font font = Gui.Instance.Fonts["HUDText"];
            TextBox first = new TextBox("GuiTests/FirstText", "", font);
            TextBox second = new TextBox("GuiTests/SecondText", "", font);
            first.Size = second.Size = new Vector2(100, 20);
            second.Location = new Vector2(0, 50);
            // Every click goes to both boxes: y 5 falls inside first (0 to 20) and y 55 inside
            // second (50 to 70).
            Action<float> click = y =>
            {
                MouseEventArgs e = new MouseEventArgs(MouseButtons.Left, ModifierKeys.None, 5, y, 0, 0, 0, 0);
                first.OnMouseDown(this, e);
                second.OnMouseDown(this, e);
            };
            // Every key goes to both boxes as well, so a box that has not been clicked last must
            // ignore it.
            Action<KeyCodes> press = key =>
            {
                KeyEventArgs e = new KeyEventArgs(key, ModifierKeys.None);
                first.OnKeyPress(this, e);
                second.OnKeyPress(this, e);
            };

            click(5);
            press(KeyCodes.A);
            click(55);
            press(KeyCodes.B);
            press(KeyCodes.C);
            press(KeyCodes.Backspace);
            // first got only A; second got b and c, and Backspace took off the c.
            Assert.Equal("a", first.Text);
            Assert.Equal("b", second.Text);
        }
    }
}
