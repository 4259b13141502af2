// Stand-in for the WPF input types the control uses (PresentationCore and WindowsBase): Mono has no
// KeyGesture and its KeyInterop throws. Only the members the project calls are here.
using System;
using System.Collections.Generic;

namespace System.Windows.Input
{
    public enum Key
    {
        None, Tab, Enter, Escape, Space, Delete, LeftShift, RightShift, LeftCtrl, RightCtrl, LeftAlt, RightAlt,
        D0, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        OemPlus, OemMinus
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        Alt = 1,
        Control = 2,
        Shift = 4,
        Windows = 8
    }

    public static class KeyInterop
    {
        private static readonly Dictionary<int, Key> Special = new Dictionary<int, Key>
        {
            {0x09, Key.Tab}, {0x0D, Key.Enter}, {0x1B, Key.Escape}, {0x20, Key.Space}, {0x2E, Key.Delete},
            {0x10, Key.LeftShift}, {0xA0, Key.LeftShift}, {0xA1, Key.RightShift},
            {0x11, Key.LeftCtrl}, {0xA2, Key.LeftCtrl}, {0xA3, Key.RightCtrl},
            {0x12, Key.LeftAlt}, {0xA4, Key.LeftAlt}, {0xA5, Key.RightAlt},
            {0xBB, Key.OemPlus}, {0xBD, Key.OemMinus}
        };

        /// <summary>
        /// Maps a Windows virtual-key code to a Key; codes without a Key here give Key.None.
        /// </summary>
        public static Key KeyFromVirtualKey(int virtualKey)
        {
            if (virtualKey >= 0x30 && virtualKey <= 0x39) return Key.D0 + (virtualKey - 0x30);
            if (virtualKey >= 0x41 && virtualKey <= 0x5A) return Key.A + (virtualKey - 0x41);
            if (virtualKey >= 0x70 && virtualKey <= 0x87) return Key.F1 + (virtualKey - 0x70);
            return Special.TryGetValue(virtualKey, out var key) ? key : Key.None;
        }
    }

    public class KeyGesture
    {
        public Key Key { get; }
        public ModifierKeys Modifiers { get; }

        /// <summary>
        /// Function keys stand alone; other keys need Control, Alt or Windows unless they are
        /// neither letters nor digits, and a modifier key cannot be the gesture's key.
        /// </summary>
        public KeyGesture(Key key, ModifierKeys modifiers)
        {
            bool functionKey = key >= Key.F1 && key <= Key.F24;
            bool commandModifier = (modifiers & (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Windows)) != 0;
            bool modifierKey = key >= Key.LeftShift && key <= Key.RightAlt;
            bool letterOrDigit = key >= Key.D0 && key <= Key.Z;
            if (!functionKey && (modifierKey || (!commandModifier && letterOrDigit)))
            {
                throw new NotSupportedException($"'{modifiers}+{key}' key and modifier combination is not supported for KeyGesture.");
            }
            Key = key;
            Modifiers = modifiers;
        }
    }
}

namespace System.Windows
{
    public struct Rect
    {
        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }

        public Rect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }
}
