// Stand-in for the Axiom 3-D engine: in place of a screen, keyboard and mouse, the frame loop
// reads commands from standard input, one a line, and prints what the window would show.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Axiom.Graphics;
using Axiom.Input;
using Axiom.Math;
using Axiom.Overlays;

namespace Axiom.Core
{
    /// <summary>
    /// Reads and runs the input commands: frames N; key NAME; down NAME; up NAME; click B;
    /// mousedown B; mouseup B; move DX DY; type TEXT; show; scene; quit. The game advances only
    /// while a command runs frames.
    /// </summary>
    internal class StandardInput
    {
        private readonly Root root;
        private readonly TextReader input;
        private readonly TextWriter output;

        public StandardInput(Root root, TextReader input, TextWriter output)
        {
            this.root = root;
            this.input = input;
            this.output = output;
        }

        public void Run()
        {
            string line;
            while (!root.EndRenderingQueued && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                int space = line.IndexOf(' ');
                string command = space < 0 ? line : line.Substring(0, space);
                string argument = space < 0 ? "" : line.Substring(space + 1).Trim();
                try
                {
                    if (command == "quit")
                    {
                        break;
                    }
                    Execute(command.ToLowerInvariant(), argument);
                }
                catch (ArgumentException e)
                {
                    output.WriteLine("input: " + e.Message);
                }
            }
            output.Flush();
        }

        private void Execute(string command, string argument)
        {
            switch (command)
            {
                case "frames":
                    Frames(int.Parse(argument, CultureInfo.InvariantCulture));
                    break;
                case "key":
                    InputDevices.Keys.Add(Key(argument));
                    Frames(1);
                    InputDevices.Keys.Remove(Key(argument));
                    Frames(1);
                    break;
                case "down":
                    InputDevices.Keys.Add(Key(argument));
                    break;
                case "up":
                    InputDevices.Keys.Remove(Key(argument));
                    break;
                case "click":
                    InputDevices.Buttons.Add(Button(argument));
                    Frames(1);
                    InputDevices.Buttons.Remove(Button(argument));
                    Frames(1);
                    break;
                case "mousedown":
                    InputDevices.Buttons.Add(Button(argument));
                    break;
                case "mouseup":
                    InputDevices.Buttons.Remove(Button(argument));
                    break;
                case "move":
                    Move(argument);
                    break;
                case "type":
                    Type(argument);
                    break;
                case "show":
                    output.WriteLine(OverlayManager.Instance.Describe());
                    output.Flush();
                    break;
                case "scene":
                    Scene();
                    break;
                default:
                    throw new ArgumentException("unknown command '" + command + "'");
            }
        }

        private void Frames(int count)
        {
            for (int i = 0; i < count && !root.EndRenderingQueued; i++)
            {
                root.RenderOneFrame();
                InputDevices.RelativeX = InputDevices.RelativeY = InputDevices.RelativeZ = 0;
            }
        }

        private void Move(string argument)
        {
            string[] parts = argument.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length != 2)
            {
                throw new ArgumentException("move takes DX DY");
            }
            int dx = int.Parse(parts[0], CultureInfo.InvariantCulture);
            int dy = int.Parse(parts[1], CultureInfo.InvariantCulture);
            RenderWindow window = root.AutoWindow;
            InputDevices.RelativeX = dx;
            InputDevices.RelativeY = dy;
            InputDevices.MouseX = System.Math.Max(0, System.Math.Min(window.Width, InputDevices.MouseX + dx));
            InputDevices.MouseY = System.Math.Max(0, System.Math.Min(window.Height, InputDevices.MouseY + dy));
            Frames(1);
        }

        private void Type(string text)
        {
            foreach (char c in text)
            {
                KeyCodes key;
                bool shift;
                if (!InputReader.FindKey(c, out key, out shift))
                {
                    throw new ArgumentException("no key types '" + c + "'");
                }
                if (shift)
                {
                    InputDevices.Keys.Add(KeyCodes.LeftShift);
                }
                InputDevices.Keys.Add(key);
                Frames(1);
                InputDevices.Keys.Remove(key);
                InputDevices.Keys.Remove(KeyCodes.LeftShift);
                Frames(1);
            }
        }

        private void Scene()
        {
            StringBuilder text = new StringBuilder();
            RenderWindow window = root.AutoWindow;
            if (window != null)
            {
                int index = 0;
                foreach (Viewport viewport in window.ViewportsByZOrder)
                {
                    Camera camera = viewport.Camera;
                    Vector3 p = camera.Position;
                    Vector3 d = camera.Direction;
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture,
                        "Viewport {0} camera={1} pos=({2:0.#},{3:0.#},{4:0.#}) dir=({5:0.###},{6:0.###},{7:0.###}){8}",
                        index++, camera.Name, p.x, p.y, p.z, d.x, d.y, d.z, viewport.IsUpdated ? "" : " not updated"));
                }
            }
            root.SceneManager.Describe(text);
            output.Write(text.ToString());
            output.Flush();
        }

        private static KeyCodes Key(string name)
        {
            KeyCodes key;
            if (!Enum.TryParse(name, true, out key))
            {
                throw new ArgumentException("no key '" + name + "'");
            }
            return key;
        }

        private static MouseButtons Button(string name)
        {
            MouseButtons button;
            if (!Enum.TryParse(name, true, out button))
            {
                throw new ArgumentException("no mouse button '" + name + "'");
            }
            return button;
        }
    }
}
