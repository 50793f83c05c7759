using Mosaik.FrontEnd.Desktop;
using System;
using System.Linq;
using Tesserae;
using static H5.Core.dom;
using static Tesserae.UI;

namespace Mosaik.FrontEnd.Components
{
    public class Keys : IComponent
    {
        const string _lng = "key-shortcut-long"
            , _md = "key-shortcut-medium"
            , _sym = "key-shortcut-symbol"
            , _win = "key-shortcut-winkey"
            , _tab = "key-shortcut-tab"
            ;

        /// <summary>
        /// The wrapper holds one child per cap plus one per separator. Animated relies on that
        /// order.
        /// </summary>
        readonly HTMLElement _key;
        /// <summary>
        /// This holds the id of the last scheduled animation tick and is reassigned on every
        /// reschedule.
        /// </summary>
        double _timeout = 0;

        /// <summary>
        /// The expression is split on '+', so a plus key must be written as "PLUS". For example,
        /// "Ctrl++" splits into "Ctrl", "" and "". Each empty piece falls to the default branch,
        /// fails to parse and shows as "?". "CommandOrControl+Shift+P" gives Command, Shift, P when
        /// isMacOS is true, and Ctrl, Shift, P otherwise.
        /// </summary>
        public static Keys FromExpression(string keyExpression, bool isMacOS)
        {
            var ret = keyExpression.Split('+');
            return new Keys(ret.Select(k => GetKeyFor(k, isMacOS)).ToArray());
        }

        /// <summary>
        /// Maps one token to a Code. Electron-style modifier names pick their variant from isMacOS.
        /// Literal symbols and the glyphs used on key caps map directly. Anything else goes through
        /// Enum.TryParse, which covers names such as "A", "F5" or "Tab". A token that matches
        /// nothing becomes Question and renders as "?".
        /// </summary>
        static Code GetKeyFor(string key, bool isMacOS)
        {
            switch (key)
            {
                case "Command":
                case "Control":
                case "CommandOrControl":
                    return isMacOS ? Code.Command : Code.Ctrl;
                case "Option":
                case "Alt":
                    return isMacOS ? Code.Option : Code.Alt;
                // AltGr maps to Alt whatever isMacOS is.
                case "AltGr":
                    return Code.Alt;
                case "Shift":
                    return Code.Shift;
                case "Super":
                case "Meta":
                    return Code.WindowsKey;
                case "PLUS":
                case "+":
                    return Code.Plus;
                case "!":
                    return Code.Exclam;
                case "\"":
                    return Code.Quotedbl;
                case "#":
                    return Code.Numbersign;
                case "$":
                    return Code.Dollar;
                case "%":
                    return Code.Percent;
                case "&":
                    return Code.Ampersand;
                case "'":
                    return Code.Quotesingle;
                case "(":
                    return Code.Parenleft;
                case ")":
                    return Code.Parenright;
                case "*":
                    return Code.Asterisk;
                case ",":
                    return Code.Comma;
                case "-":
                    return Code.Hyphen;
                case ".":
                    return Code.Period;
                case "/":
                    return Code.Slash;
                case "0":
                    return Code.Zero;
                case "1":
                    return Code.One;
                case "2":
                    return Code.Two;
                case "3":
                    return Code.Three;
                case "4":
                    return Code.Four;
                case "5":
                    return Code.Five;
                case "6":
                    return Code.Six;
                case "7":
                    return Code.Seven;
                case "8":
                    return Code.Eight;
                case "9":
                    return Code.Nine;
                case ":":
                    return Code.Colon;
                case ";":
                    return Code.Semicolon;
                case "<":
                    return Code.Less;
                case "=":
                    return Code.Equal;
                case ">":
                    return Code.Greater;
                case "?":
                    return Code.Question;
                case "@":
                    return Code.At;
                case "[":
                    return Code.Bracketleft;
                case "\\":
                    return Code.Backslash;
                case "]":
                    return Code.Bracketright;
                case "^":
                    return Code.Circumflex;
                case "_":
                    return Code.Underscore;
                case "`":
                    return Code.Grave;
                case "↵":
                    return Code.Enter;
                case "ALT":
                    return Code.Alt;
                case "FN":
                    return Code.FN;
                case "⇥":
                    return Code.Tab;
                case "⇪":
                    return Code.CapsLock;
                case "⇧":
                    return Code.Shift;
                case "⟵":
                    return Code.Backspace;
                case "INS":
                    return Code.Insert;
                case "HOME":
                    return Code.Home;
                case "DEL":
                    return Code.Delete;
                case "END":
                    return Code.End;
                case "ESC":
                    return Code.Escape;
                case "⌘":
                    return Code.Command;
                case "⌥":
                    return Code.Option;
                case "NUM":
                    return Code.NumLock;
                case "↑":
                    return Code.ArrowUp;
                case "↓":
                    return Code.ArrowDown;
                case "←":
                    return Code.ArrowLeft;
                case "→":
                    return Code.ArrowRight;
                case "PGUP":
                    return Code.PageUp;
                case "PGDN":
                    return Code.PageDown;
                case "SPACE":
                    return Code.Space;
                case "PRNT":
                    return Code.PrintScreen;
                case "⊞":
                    return Code.WindowsKey;
                case "{":
                    return Code.BraceLeft;
                case "|":
                    return Code.Bar;
                case "}":
                    return Code.BraceRight;
                case "~":
                    return Code.Tilde;
                default:
                    // Letters and function keys have no case above and reach the caller only
                    // through this parse.
                    if (Enum.TryParse<Code>(key, ignoreCase: true, out Code code))
                        return code;
                    else
                        return Code.Question;
            }
        }

        /// <summary>
        /// Every cap after the first gets a "+" separator div before it. So three codes give five
        /// children, and no codes give an empty wrapper.
        /// </summary>
        public Keys(params Code[] codes)
        {
            _key = Div(_("key-shortcut-wrapper"));

            bool first = true;
            foreach (var code in codes)
            {
                var (keyString, shortcutType) = GetString(code);
                if (!first)
                {
                    _key.appendChild(Div(_("key-plus", text: "+")));
                }
                // For plain characters the type is empty, and the element gets only the
                // "key-shortcut" class.
                _key.appendChild(Div(_("key-shortcut " + shortcutType, text: keyString)));
                first = false;
            }
        }

        /// <summary>
        /// A null action adds neither the hover class nor a handler. The event is stopped before
        /// the action runs, so the click does not also reach enclosing elements.
        /// </summary>
        public Keys OnClick(Action click)
        {
            if (click != null)
            {
                _key.classList.add("key-hover");
                _key.onclick += e =>
                {
                    StopEvent(e);
                    click();
                };
            }
            return this;
        }

        public Keys Hover()
        {
            _key.classList.add("key-hover");
            return this;
        }

        public Keys Large()
        {
            _key.classList.add("key-shortcut-large");
            return this;
        }

        /// <summary>
        /// The children include the "+" separators, so the stagger runs over caps and separators
        /// together. For Ctrl+Shift+P the five children get delays of 0, 500, 1000, 1500 and 2000
        /// ms, and delay ends at 2500.
        /// </summary>
        public Keys Animated()
        {
            int delay = 0;
            foreach (var key in _key.children)
            {
                var hkey = key.As<HTMLElement>();
                hkey.style.transitionDelay = delay.ToString() + "ms";
                delay = delay + 500;
            }

            _key.classList.add("key-shortcut-large");
            // The first toggle waits until the element is mounted and then 3000 ms more, so the
            // caps start up before any press is shown.
            DomObserver.WhenMounted(_key, () =>
            {
                _timeout = window.setTimeout((t) =>
                {
                    Anim();
                }, 3000);
            });

            return this;

            // Each call flips every child's "key-down" class. If any child was down, the keys have
            // just been released and the next press waits delay * 10. Otherwise they have just
            // been pressed and the release waits delay * 2. With delay 2500 that is 25000 ms up
            // and 5000 ms down. Anim reads the final value of delay, not the per-child values.
            void Anim()
            {
                bool wasDown = false;
                // Rescheduling happens only while the element is mounted, so the loop ends on the
                // first tick after removal.
                if (IsMounted(_key))
                {
                    foreach (var key in _key.children)
                    {
                        var hkey = key.As<HTMLElement>();
                        if (hkey.classList.contains("key-down"))
                        {
                            wasDown = true;
                            hkey.classList.remove("key-down");
                        }
                        else
                        {
                            hkey.classList.add("key-down");
                        }
                    }
                    _timeout = window.setTimeout((t) =>
                    {
                        Anim();
                    }, wasDown ? delay * 10 : delay * 2);
                }
            }
        }
        /// <summary>
        /// Returns the cap text and the CSS class that sizes the cap. Plain characters get no
        /// class. Modifiers, words and arrows get the symbol, medium, long, tab or Windows-key
        /// classes.
        /// </summary>
        private (string keyString, string shortcutType) GetString(Code code)
        {
            switch (code)
            {
                case Code.Exclam:
                    return ("!", "");
                case Code.Quotedbl:
                    return ("\"", "");
                case Code.Numbersign:
                    return ("#", "");
                case Code.Dollar:
                    return ("$", "");
                case Code.Percent:
                    return ("%", "");
                case Code.Ampersand:
                    return ("&", "");
                case Code.Quotesingle:
                    return ("'", "");
                case Code.Parenleft:
                    return ("(", "");
                case Code.Parenright:
                    return (")", "");
                case Code.Asterisk:
                    return ("*", "");
                case Code.Plus:
                    return ("+", "");
                case Code.Comma:
                    return (",", "");
                case Code.Hyphen:
                    return ("-", "");
                case Code.Period:
                    return (".", "");
                case Code.Slash:
                    return ("/", "");
                case Code.Zero:
                    return ("0", "");
                case Code.One:
                    return ("1", "");
                case Code.Two:
                    return ("2", "");
                case Code.Three:
                    return ("3", "");
                case Code.Four:
                    return ("4", "");
                case Code.Five:
                    return ("5", "");
                case Code.Six:
                    return ("6", "");
                case Code.Seven:
                    return ("7", "");
                case Code.Eight:
                    return ("8", "");
                case Code.Nine:
                    return ("9", "");
                case Code.Colon:
                    return (":", "");
                case Code.Semicolon:
                    return (";", "");
                case Code.Less:
                    return ("<", "");
                case Code.Equal:
                    return ("=", "");
                case Code.Greater:
                    return (">", "");
                case Code.Question:
                    return ("?", "");
                case Code.At:
                    return ("@", "");
                case Code.Bracketleft:
                    return ("[", "");
                case Code.Backslash:
                    return (@"\", "");
                case Code.Bracketright:
                    return ("]", "");
                case Code.Circumflex:
                    return ("^", "");
                case Code.Underscore:
                    return ("_", "");
                case Code.Grave:
                    return ("`", "");
                case Code.Enter:
                    return ("↵", "");
                case Code.Alt:
                    return ("ALT", _md);
                case Code.Ctrl:
                    // The Ctrl label follows ElectronBridge.OS at construction, not the isMacOS
                    // value passed to FromExpression. On macOS it shows "^", the same text as
                    // Circumflex but with the symbol class.
                    return ElectronBridge.OS == OS.MacOS ? ("^", _sym) : ("CTRL", _md);
                case Code.FN:
                    return ("FN", _md);
                case Code.Tab:
                    return ("tab", _tab);
                case Code.CapsLock:
                    return ("⇪", _sym);
                case Code.Shift:
                    return ("⇧", _sym);
                case Code.Backspace:
                    return ("⟵", _sym);
                case Code.Insert:
                    return ("ins", _md);
                case Code.Home:
                    return ("home", _md);
                case Code.Delete:
                    return ("del", _md);
                case Code.End:
                    return ("end", _md);
                case Code.Escape:
                    return ("esc", _md);
                case Code.Command:
                    return ("⌘", _sym);
                case Code.Option:
                    return ("⌥", _sym);
                case Code.NumLock:
                    return ("num", _md);
                case Code.ArrowUp:
                    return ("↑", _sym);
                case Code.ArrowDown:
                    return ("↓", _sym);
                case Code.ArrowLeft:
                    return ("←", _sym);
                case Code.ArrowRight:
                    return ("→", _sym);
                case Code.PageDown:
                    return ("pgdn", _md);
                case Code.PageUp:
                    return ("pgup", _md);
                case Code.Space:
                    return ("space", _lng);
                case Code.PrintScreen:
                    return ("prnt", _md);
                case Code.WindowsKey:
                    return ("⊞", _win);
                case Code.BraceLeft:
                    return ("{", "");
                case Code.Bar:
                    return ("|", "");
                case Code.BraceRight:
                    return ("}", "");
                case Code.Tilde:
                    return ("~", "");
                // Codes without a case, such as letters, F1 to F12 and EmptySpace, show their enum
                // name, so A shows "A" and F5 shows "F5".
                default:
                    return (code.ToString(), "");
            }
        }

        public HTMLElement Render() => _key;

        /// <summary>
        /// Code values for control keys.
        /// </summary>
        public enum Code
        {
            /// <summary>
            /// Space character.
            /// </summary>
            EmptySpace = 32,
            /// <summary>
            /// Exclamation mark character.
            /// </summary>
            Exclam = 33,
            /// <summary>
            /// Quotedbl character.
            /// </summary>
            Quotedbl = 34,
            /// <summary>
            /// Number sign character.
            /// </summary>
            Numbersign = 35,
            /// <summary>
            /// Dollar sign character.
            /// </summary>
            Dollar = 36,
            /// <summary>
            /// Percent character.
            /// </summary>
            Percent = 37,
            /// <summary>
            /// Ampersand character.
            /// </summary>
            Ampersand = 38,
            /// <summary>
            /// Quotesingle character.
            /// </summary>
            Quotesingle = 39,
            /// <summary>
            /// Left parenthesis character.
            /// </summary>
            Parenleft = 40,
            /// <summary>
            /// Right parenthesis character.
            /// </summary>
            Parenright = 41,
            /// <summary>
            /// Asterisk character.
            /// </summary>
            Asterisk = 42,
            /// <summary>
            /// Plus character.
            /// </summary>
            Plus = 43,
            /// <summary>
            /// Comma character.
            /// </summary>
            Comma = 44,
            /// <summary>
            /// Hyphen-minus character.
            /// </summary>
            Hyphen = 45,
            /// <summary>
            /// Full stop character.
            /// </summary>
            Period = 46,
            /// <summary>
            /// Solidus character.
            /// </summary>
            Slash = 47,
            /// <summary>
            /// Zero character.
            /// </summary>
            Zero = 48,
            /// <summary>
            /// Digit one character.
            /// </summary>
            One = 49,
            /// <summary>
            /// Digit two character.
            /// </summary>
            Two = 50,
            /// <summary>
            /// Digit three character.
            /// </summary>
            Three = 51,
            /// <summary>
            /// Digit four character.
            /// </summary>
            Four = 52,
            /// <summary>
            /// Digit five character.
            /// </summary>
            Five = 53,
            /// <summary>
            /// Digit six character.
            /// </summary>
            Six = 54,
            /// <summary>
            /// Digit seven character.
            /// </summary>
            Seven = 55,
            /// <summary>
            /// Digit eight character.
            /// </summary>
            Eight = 56,
            /// <summary>
            /// Digit nine character.
            /// </summary>
            Nine = 57,
            /// <summary>
            /// Colon character.
            /// </summary>
            Colon = 58,
            /// <summary>
            /// Semi-colon character.
            /// </summary>
            Semicolon = 59,
            /// <summary>
            /// Less-than sign character.
            /// </summary>
            Less = 60,
            /// <summary>
            /// Equal sign character.
            /// </summary>
            Equal = 61,
            /// <summary>
            /// Greater-than sign character.
            /// </summary>
            Greater = 62,
            /// <summary>
            /// Question mark character.
            /// </summary>
            Question = 63,
            /// <summary>
            /// Commercial at character.
            /// </summary>
            At = 64,
            /// <summary>
            /// A character.
            /// </summary>
            A = 65,
            /// <summary>
            /// B character.
            /// </summary>
            B = 66,
            /// <summary>
            /// C character.
            /// </summary>
            C = 67,
            /// <summary>
            /// D character.
            /// </summary>
            D = 68,
            /// <summary>
            /// E character.
            /// </summary>
            E = 69,
            /// <summary>
            /// F character.
            /// </summary>
            F = 70,
            /// <summary>
            /// G character.
            /// </summary>
            G = 71,
            /// <summary>
            /// H character.
            /// </summary>
            H = 72,
            /// <summary>
            /// I character.
            /// </summary>
            I = 73,
            /// <summary>
            /// J character.
            /// </summary>
            J = 74,
            /// <summary>
            /// K character.
            /// </summary>
            K = 75,
            /// <summary>
            /// L character.
            /// </summary>
            L = 76,
            /// <summary>
            /// M character.
            /// </summary>
            M = 77,
            /// <summary>
            /// N character.
            /// </summary>
            N = 78,
            /// <summary>
            /// O character.
            /// </summary>
            O = 79,
            /// <summary>
            /// P character.
            /// </summary>
            P = 80,
            /// <summary>
            /// Q character.
            /// </summary>
            Q = 81,
            /// <summary>
            /// R character.
            /// </summary>
            R = 82,
            /// <summary>
            /// S character.
            /// </summary>
            S = 83,
            /// <summary>
            /// T character.
            /// </summary>
            T = 84,
            /// <summary>
            /// U character.
            /// </summary>
            U = 85,
            /// <summary>
            /// V character.
            /// </summary>
            V = 86,
            /// <summary>
            /// W character.
            /// </summary>
            W = 87,
            /// <summary>
            /// X character.
            /// </summary>
            X = 88,
            /// <summary>
            /// Y character.
            /// </summary>
            Y = 89,
            /// <summary>
            /// Z character.
            /// </summary>
            Z = 90,
            /// <summary>
            /// Left square bracket character.
            /// </summary>
            Bracketleft = 91,
            /// <summary>
            /// Reverse solidus character.
            /// </summary>
            Backslash = 92,
            /// <summary>
            /// Right square bracket character.
            /// </summary>
            Bracketright = 93,
            /// <summary>
            /// Circumflex accent character.
            /// </summary>
            Circumflex = 94,
            /// <summary>
            /// Low line character.
            /// </summary>
            Underscore = 95,
            /// <summary>
            /// Grave accent character.
            /// </summary>
            Grave = 96,
            /// <summary>
            /// Enter key.
            /// </summary>
            Enter = 97,
            /// <summary>
            /// Alt key.
            /// </summary>
            Alt = 98,
            /// <summary>
            /// Left Alt key.
            /// </summary>
            LeftAlt = Alt,

            /// <summary>
            /// Ctrl key.
            /// </summary>
            Ctrl = 99,
            /// <summary>
            /// Fn key.
            /// </summary>
            FN = 100,

            /// <summary>
            /// Tab key.
            /// </summary>
            Tab = 101,
            /// <summary>
            /// Caps lock key.
            /// </summary>
            CapsLock = 102,
            /// <summary>
            /// Shift key.
            /// </summary>
            Shift = 103,
            /// <summary>
            /// Backspace key.
            /// </summary>
            Backspace = 104,

            /// <summary>
            /// Ins key.
            /// </summary>
            Insert = 105,
            /// <summary>
            /// Home key.
            /// </summary>
            Home = 106,
            /// <summary>
            /// Delete key.
            /// </summary>
            Delete = 107,
            /// <summary>
            /// End key.
            /// </summary>
            End = 108,

            /// <summary>
            /// Esc key.
            /// </summary>
            Escape = 109,
            /// <summary>
            /// Ctrl/command key.
            /// </summary>
            Command = 110,
            /// <summary>
            /// Meta key: the command key on macOS.
            /// </summary>
            Meta = Command,
            /// <summary>
            /// Alt key or option key.
            /// </summary>
            Option = 111,
            /// <summary>
            /// Left option key.
            /// </summary>
            LeftOption = Option,
            /// <summary>
            /// NumLock key.
            /// </summary>
            NumLock = 112,

            /// <summary>
            /// Arrow up key.
            /// </summary>
            ArrowUp = 113,
            /// <summary>
            /// Arrow down key.
            /// </summary>
            ArrowDown = 114,
            /// <summary>
            /// Arrow left key.
            /// </summary>
            ArrowLeft = 115,
            /// <summary>
            /// Arrow right key.
            /// </summary>
            ArrowRight = 116,
            /// <summary>
            /// Page down key.
            /// </summary>
            PageDown = 117,
            /// <summary>
            /// Page up key.
            /// </summary>
            PageUp = 118,

            /// <summary>
            /// Spacebar key.
            /// </summary>
            Space = 119,
            /// <summary>
            /// PrtScr key.
            /// </summary>
            PrintScreen = 120,
            /// <summary>
            /// Windows key.
            /// </summary>
            WindowsKey = 121,
            /// <summary>
            /// Left brace character.
            /// </summary>
            BraceLeft = 123,
            /// <summary>
            /// Vertical line character.
            /// </summary>
            Bar = 124,
            /// <summary>
            /// Right brace character.
            /// </summary>
            BraceRight = 125,
            /// <summary>
            /// Tilde character.
            /// </summary>
            Tilde = 126,

            /// <summary>
            /// F1 key.
            /// </summary>
            F1 = 0xF001,
            /// <summary>
            /// F2 key.
            /// </summary>
            F2 = 0xF002,
            /// <summary>
            /// F3 key.
            /// </summary>
            F3 = 0xF003,
            /// <summary>
            /// F4 key.
            /// </summary>
            F4 = 0xF004,
            /// <summary>
            /// F5 key.
            /// </summary>
            F5 = 0xF005,
            /// <summary>
            /// F6 key.
            /// </summary>
            F6 = 0xF006,
            /// <summary>
            /// F7 key.
            /// </summary>
            F7 = 0xF007,
            /// <summary>
            /// F8 key.
            /// </summary>
            F8 = 0xF008,
            /// <summary>
            /// F9 key.
            /// </summary>
            F9 = 0xF009,
            /// <summary>
            /// F10 key.
            /// </summary>
            F10 = 0xF00A,
            /// <summary>
            /// F11 key.
            /// </summary>
            F11 = 0xF00B,
            /// <summary>
            /// F12 key.
            /// </summary>
            F12 = 0xF00C
        }
    }
}
