// Stand-in of Silverlight's System.Windows.Input: the event arguments of taps, mouse, keys and manipulations (the
// host fills them in as a finger or the keyboard would), the Key values and the on-screen keyboard's input scopes.
using System;
using System.Collections;
using System.Windows.Markup;

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
        // Where the host says the finger was; (0,0) unless it says.
        internal Point Position { get; set; }
        public bool Handled { get; set; }
        /// <summary>
        /// relativeTo is ignored and the host's point comes back whatever element is passed, while
        /// Silverlight gives the position relative to that element.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return Position; }
    }

    public class MouseEventArgs : RoutedEventArgs
    {
        internal Point Position { get; set; }
        /// <summary>
        /// As for taps, relativeTo is not used here.
        /// </summary>
        public Point GetPosition(UIElement relativeTo) { return Position; }
    }

    public class MouseButtonEventArgs : MouseEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseEventHandler(object sender, MouseEventArgs e);
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public sealed class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
        public int PlatformKeyCode { get; internal set; }
        public bool Handled { get; set; }
    }

    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    // Silverlight's values.
    public enum Key
    {
        None = 0, Back = 1, Tab = 2, Enter = 3, Shift = 4, Ctrl = 5, Alt = 6, CapsLock = 7, Escape = 8, Space = 9,
        PageUp = 10, PageDown = 11, End = 12, Home = 13, Left = 14, Up = 15, Right = 16, Down = 17, Insert = 18, Delete = 19,
        D0 = 20, D1 = 21, D2 = 22, D3 = 23, D4 = 24, D5 = 25, D6 = 26, D7 = 27, D8 = 28, D9 = 29,
        A = 30, B = 31, C = 32, D = 33, E = 34, F = 35, G = 36, H = 37, I = 38, J = 39, K = 40, L = 41, M = 42,
        N = 43, O = 44, P = 45, Q = 46, R = 47, S = 48, T = 49, U = 50, V = 51, W = 52, X = 53, Y = 54, Z = 55,
        NumPad0 = 68, NumPad1 = 69, NumPad2 = 70, NumPad3 = 71, NumPad4 = 72, NumPad5 = 73, NumPad6 = 74,
        NumPad7 = 75, NumPad8 = 76, NumPad9 = 77, Multiply = 78, Add = 79, Subtract = 80, Decimal = 81, Divide = 82,
        Unknown = 255
    }

    public sealed class ManipulationDelta
    {
        public Point Translation { get; internal set; }
        public Point Scale { get; internal set; }
    }

    public sealed class ManipulationStartedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public sealed class ManipulationDeltaEventArgs : RoutedEventArgs
    {
        public ManipulationDelta DeltaManipulation { get; internal set; } = new ManipulationDelta();
        public ManipulationDelta CumulativeManipulation { get; internal set; } = new ManipulationDelta();
        public bool Handled { get; set; }
    }

    public sealed class ManipulationCompletedEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    [ContentProperty("Names")]
    public sealed class InputScope : DependencyObject
    {
        public IList Names { get; } = new ArrayList();
    }

    public sealed class InputScopeName : DependencyObject
    {
        public InputScopeNameValue NameValue { get; set; }
    }

    /// <summary>
    /// Only some of the names in Silverlight's enumeration are defined, so a scope name outside
    /// this list cannot be given in code or parsed from XAML here.
    /// </summary>
    public enum InputScopeNameValue
    {
        Default = 0, Url = 1, EmailSmtpAddress = 5, PersonalFullName = 7, PostalCode = 14, CurrencyAmountAndSymbol = 20,
        CurrencyAmount = 21, Date = 22, Digits = 28, Number = 29, Password = 31, TelephoneNumber = 32, Time = 36,
        Text = 49, Chat = 50, Search = 51, NameOrPhoneNumber = 52, EmailNameOrAddress = 53
    }
}
