// Stand-in for the Axiom 3-D engine: the key and mouse button codes of its input system.
namespace Axiom.Input
{
    /// <summary>
    /// Keyboard keys. The keys from A to Period are exactly those that type a character, and so
    /// are those from NumPad0 to NumLock; every other key lies outside both ranges. Where a key
    /// has two names, both have one value.
    /// </summary>
    public enum KeyCodes
    {
        None = 0,
        A = 1, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        Minus, Equals, OpenBracket, CloseBracket, Backslash, Semicolon, Quotes, Tilde, Slash,
        Comma, Period,
        NumPad0 = 100, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Add, Subtract, Multiply, Divide, Decimal, NumLock,
        Escape = 200, Return, Space, Tab, Backspace, Delete, Insert, Home, End, PageUp, PageDown,
        Up, Down, Left, Right,
        LeftShift, ShiftLeft = LeftShift, RightShift, ShiftRight = RightShift, Shift = RightShift,
        LeftControl, RightControl, LeftAlt, RightAlt, CapsLock, Capital = CapsLock,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Back = Backspace,
    }

    /// <summary>Mouse buttons.</summary>
    public enum MouseButtons
    {
        Left = 0,
        Right = 1,
        Middle = 2,
    }

    /// <summary>Modifier keys held with a key.</summary>
    public enum ModifierKeys
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
    }
}
