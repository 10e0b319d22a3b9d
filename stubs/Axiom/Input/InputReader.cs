// Stand-in for the Axiom 3-D engine: keyboard and mouse input, taken from standard input
// through the frame loop (see Axiom.Core.Root.StartRendering) instead of devices.
using System;
using System.Collections.Generic;
using Axiom.Graphics;

namespace Axiom.Input
{
    /// <summary>
    /// Holds what the keyboard and mouse do in the current frame. The frame loop writes it; a
    /// reader's Capture takes a copy.
    /// </summary>
    internal static class InputDevices
    {
        public static readonly HashSet<KeyCodes> Keys = new HashSet<KeyCodes>();
        public static readonly HashSet<MouseButtons> Buttons = new HashSet<MouseButtons>();
        public static int MouseX;
        public static int MouseY;
        public static int MouseZ;
        public static int RelativeX;
        public static int RelativeY;
        public static int RelativeZ;
    }

    /// <summary>
    /// Polled keyboard and mouse state, and the character a key types.
    /// </summary>
    public abstract class InputReader : IDisposable
    {
        private readonly HashSet<KeyCodes> keys = new HashSet<KeyCodes>();
        private readonly HashSet<MouseButtons> buttons = new HashSet<MouseButtons>();
        private int absX, absY, absZ, relX, relY, relZ;
        private bool disposed;

        public bool UseKeyboardEvents { get; set; }
        public bool UseMouseEvents { get; set; }

        public void Initialize(RenderWindow parent, bool useKeyboard, bool useMouse, bool useGamepad, bool ownMouse)
        {
        }

        /// <summary>Takes the state of the current frame.</summary>
        public void Capture()
        {
            if (disposed)
            {
                throw new ObjectDisposedException("InputReader");
            }
            keys.Clear();
            keys.UnionWith(InputDevices.Keys);
            buttons.Clear();
            buttons.UnionWith(InputDevices.Buttons);
            absX = InputDevices.MouseX;
            absY = InputDevices.MouseY;
            absZ = InputDevices.MouseZ;
            relX = InputDevices.RelativeX;
            relY = InputDevices.RelativeY;
            relZ = InputDevices.RelativeZ;
        }

        public bool IsKeyPressed(KeyCodes key)
        {
            return keys.Contains(key);
        }

        public bool IsMousePressed(MouseButtons button)
        {
            return buttons.Contains(button);
        }

        public int AbsoluteMouseX { get { return absX; } }
        public int AbsoluteMouseY { get { return absY; } }
        public int AbsoluteMouseZ { get { return absZ; } }
        public int RelativeMouseX { get { return relX; } }
        public int RelativeMouseY { get { return relY; } }
        public int RelativeMouseZ { get { return relZ; } }

        public void Dispose()
        {
            disposed = true;
        }

        private const string Letters = "abcdefghijklmnopqrstuvwxyz";
        private const string Digits = "0123456789";
        private const string ShiftedDigits = ")!@#$%^&*(";
        private const string Punctuation = "-=[]\\;'`/,.";
        private const string ShiftedPunctuation = "_+{}|:\"~?<>";
        private const string NumPad = "0123456789+-*/.";

        /// <summary>
        /// The character a key types on a US layout, with Shift as given; 0 for a key that types
        /// none.
        /// </summary>
        public static char GetKeyChar(KeyCodes key, ModifierKeys modifiers)
        {
            bool shift = (modifiers & ModifierKeys.Shift) != 0;
            int code = (int)key;
            if (key >= KeyCodes.A && key <= KeyCodes.Z)
            {
                char c = Letters[code - (int)KeyCodes.A];
                return shift ? char.ToUpperInvariant(c) : c;
            }
            if (key >= KeyCodes.D0 && key <= KeyCodes.D9)
            {
                return (shift ? ShiftedDigits : Digits)[code - (int)KeyCodes.D0];
            }
            if (key >= KeyCodes.Minus && key <= KeyCodes.Period)
            {
                return (shift ? ShiftedPunctuation : Punctuation)[code - (int)KeyCodes.Minus];
            }
            if (key >= KeyCodes.NumPad0 && key <= KeyCodes.Decimal)
            {
                return NumPad[code - (int)KeyCodes.NumPad0];
            }
            if (key == KeyCodes.Space)
            {
                return ' ';
            }
            if (key == KeyCodes.Tab)
            {
                return '\t';
            }
            return '\0';
        }

        /// <summary>
        /// The key, and whether Shift is needed, that types a character; false for a character
        /// no key types.
        /// </summary>
        internal static bool FindKey(char c, out KeyCodes key, out bool shift)
        {
            foreach (KeyCodes k in Enum.GetValues(typeof(KeyCodes)))
            {
                if (k >= KeyCodes.NumPad0 && k <= KeyCodes.NumLock)
                {
                    continue;
                }
                if (GetKeyChar(k, ModifierKeys.None) == c)
                {
                    key = k;
                    shift = false;
                    return true;
                }
                if (GetKeyChar(k, ModifierKeys.Shift) == c)
                {
                    key = k;
                    shift = true;
                    return true;
                }
            }
            key = KeyCodes.None;
            shift = false;
            return false;
        }
    }

    /// <summary>A key pressed, with the modifiers held.</summary>
    public class KeyEventArgs : EventArgs
    {
        private readonly KeyCodes key;
        private readonly ModifierKeys modifiers;

        public KeyEventArgs(KeyCodes key, ModifierKeys modifiers)
        {
            this.key = key;
            this.modifiers = modifiers;
        }

        public KeyCodes Key { get { return key; } }
        public char KeyChar { get { return InputReader.GetKeyChar(key, modifiers); } }
    }

    /// <summary>A mouse event: the position and the movement.</summary>
    public class MouseEventArgs : EventArgs
    {
        private readonly float x, y, relativeX, relativeY;

        public MouseEventArgs(MouseButtons button, ModifierKeys modifiers, float x, float y, float z, float relativeX, float relativeY, float relativeZ)
        {
            this.x = x;
            this.y = y;
            this.relativeX = relativeX;
            this.relativeY = relativeY;
        }

        public float X { get { return x; } }
        public float Y { get { return y; } }
        public float RelativeX { get { return relativeX; } }
        public float RelativeY { get { return relativeY; } }
    }
}
