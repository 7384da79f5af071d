using ZENLETIX.WebSocketServerLIB.EventArguments;
using ZENLETIX.SimplSharp.Library.IO.Utilities;
using System;
using System.Runtime.CompilerServices;

namespace ZENLETIX.WebSocketServerLIB.SmartComponents
{

    /// <summary>
    /// DialpadComponent -
    /// Smart Component that can function as a Dialpad
    /// This component extends the <see cref="KeypadComponent" /> class and adds a 
    /// DIGITAL and SERIAL components specific for a dialpad.
    ///</summary>
    public class DialpadComponent : KeypadComponent
    {
        /// <summary>
        /// MAX_OTHER_BUTTONS
        /// </summary>
        public const ushort MAX_OTHER_BUTTONS = 4;
        /// <summary>
        /// DIALSTRING_JOIN
        /// </summary>
        public const ushort DIALSTRING_JOIN = 81;
        /// <summary>
        /// DIALSTRING_DTMF_JOIN
        /// </summary>
        public const ushort DIALSTRING_DTMF_JOIN = 82;
        /// <summary>
        /// OTHER_BUTTONS_BASE
        /// </summary>
        public const ushort OTHER_BUTTONS_BASE = 90;
        /// <summary>
        /// CLEAR_JOIN
        /// </summary>
        public const ushort CLEAR_JOIN = 91;
        /// <summary>
        /// BACK_JOIN
        /// </summary>
        public const ushort BACK_JOIN = 92;

        private StringEventHandler _onDialstringChange;
        /// <summary>
        /// OnDialstringChange - EVENT SignalChange
        /// </summary>
        public event EventArguments.StringEventHandler OnDialstringChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onDialstringChange += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onDialstringChange -= value;
            }
        }

        /// <summary>
        /// OnOtherButtonSignalChange - EVENT SignalChange
        /// </summary>
        private DigitalEventHandler _onOtherButtonSignalChange;
        public event DigitalEventHandler OnOtherButtonSignalChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onOtherButtonSignalChange += value;
            }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onOtherButtonSignalChange -= value;
            }
        }

        private bool useDTMF;
        private string dialString;
        private string[] digitText;

        /// <summary>
        /// Constructor
        /// </summary>
        public DialpadComponent()
        {
            useDTMF = false;
            dialString = string.Empty;
            // The array is zero-based and holds the text for buttons 1 to MAX_DIGITS at [Index -
            // 1].
            digitText = new string[MAX_DIGITS];
        }

        /// <summary>
        /// Override SetDigitTextMain - keep track of the text that is set to each button
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Text"></param>
        public override void SetDigitTextMain(ushort Index, string Text)
        {
            base.SetDigitTextMain(Index, Text);

            // Index 0 reaches the serial join through the base method but is not stored, because
            // the array has no slot for it.
            if (Index > 0 && Index <= MAX_DIGITS)
                digitText[Index - 1] = Text;
        }

        /// <summary>
        /// Override SetDigitFeedback - add pressed digit characters to the DialString
        /// if not using DTMF
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="State"></param>
        public override void SetDigitFeedback(ushort Index, ushort State)
        {
            base.SetDigitFeedback(Index, State);

            if (Index > 0 && Index <= MAX_DIGITS)
            {
                if (State.FromCrestronBool())
                {
                    if (!useDTMF)
                    {
                        // Text is appended only on the press edge, not on release, and only while
                        // DTMF is off. A button with no text set appends nothing, because the null
                        // entry formats as empty.
                        dialString = string.Format("{0}{1}", dialString, digitText[Index - 1]);

                        this.RefreshDialstring();
                    }
                }
            }
        }

        /// <summary>
        /// Set the DialString string
        /// </summary>
        /// <param name="Text"></param>
        public void SetDialstring(string Text)
        {
            if (!useDTMF)
            {
                // While DTMF is on, the external setter is ignored, just as local editing is.
                dialString = Text;
                this.RefreshDialstring();
            }
        }

        /// <summary>
        /// SetDialstringFeedback
        /// </summary>
        /// <param name="Text"></param>
        public void SetDialstringFeedback(string Text)
        {
            SetSerialFeedback(DIALSTRING_JOIN, Text);
        }

        /// <summary>
        /// SetOtherButtonFeedback
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="State"></param>
        public void SetOtherButtonFeedback(ushort Index, ushort State)
        {
            SetDigitalFeedback((ushort)(OTHER_BUTTONS_BASE + Index), State);
        }

        /// <summary>
        /// SetDialstringUseDTMFFeedback
        /// </summary>
        /// <param name="State"></param>
        public void SetDialstringUseDTMFFeedback(ushort State)
        {
            SetDigitalFeedback(DIALSTRING_DTMF_JOIN, State);
            // The join is driven before the flag is stored, so feedback is sent even if the state
            // does not change.
            useDTMF = State.FromCrestronBool();
        }

        /// <summary>
        /// Override VIRTUAL method to tunnel on digital change for 
        /// the Dialpad component
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void Digitals_OnSignalChange(object sender, DigitalEventArgs args)
        {
            base.Digitals_OnSignalChange(sender, args);

            // Clear and back are only handled while someone is subscribed to
            // OnOtherButtonSignalChange. With no subscriber, those buttons never edit the dial
            // string.
            if (this._onOtherButtonSignalChange != null)
            {
                // Joins 91 to 94 map to buttons 1 to 4. Join 90 gives 0 and is ignored.
                int buttonNumber = args.Index - OTHER_BUTTONS_BASE;

                if (buttonNumber > 0 && buttonNumber <= MAX_OTHER_BUTTONS)
                {
                    if (args.Index == CLEAR_JOIN || args.Index == BACK_JOIN)
                    {
                        // Clear and back are swallowed completely in DTMF mode, with no event and
                        // no edit. The other buttons are always forwarded.
                        if (!useDTMF)
                        {
                            this._onOtherButtonSignalChange(this, new DigitalEventArgs((ushort)buttonNumber, args.Payload));

                            // The dial string changes only on the press, not on the release.
                            if (args.Payload.FromCrestronBool())
                            {
                                if (args.Index == CLEAR_JOIN)
                                    this.ClearDialstring();

                                else if (args.Index == BACK_JOIN)
                                    this.RemoveDialstringCharacter();
                            }
                        }
                    }
                    else
                    {
                        this._onOtherButtonSignalChange(this, new DigitalEventArgs((ushort)buttonNumber, args.Payload));
                    }
                }
            }
        }

        /// <summary>
        /// Override VIRTUAL method to Handle Serial backspace or text
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void Serials_OnSignalChange(object sender, StringEventArgs args)
        {
            base.Serials_OnSignalChange(sender, args);

            // Every serial change on this component edits the dial string, whatever its index. The
            // literal "Backspace" removes the last character, and any other payload is offered as
            // a character to append.
            if (args.Payload.Equals("Backspace"))
                RemoveDialstringCharacter();
            else
                AddDialstringCharacter(args.Payload);
        }

        /// <summary>
        /// AddDialStringCharacter
        /// </summary>
        /// <param name="text"></param>
        private void AddDialstringCharacter(string text)
        {
            // Only one-character payloads are appended. Empty or longer strings are ignored.
            if (!useDTMF && text.Length == 1)
            {
                dialString = string.Format("{0}{1}", dialString, text);
                this.RefreshDialstring();
            }
        }

        /// <summary>
        /// RemoveDialstringCharacter
        /// </summary>
        private void RemoveDialstringCharacter()
        {
            if (!useDTMF && dialString.Length > 0)
            {
                // The last character is removed. The length check above keeps an empty string from
                // throwing.
                dialString = dialString.Remove(dialString.Length - 1, 1);
                this.RefreshDialstring();
            }
        }

        /// <summary>
        /// ClearDialstring
        /// </summary>
        private void ClearDialstring()
        {
            if (!useDTMF)
            {
                dialString = string.Empty;
                this.RefreshDialstring();
            }
        }

        /// <summary>
        /// RefreshDialString - refresh the component internal DialString variable
        /// </summary>
        private void RefreshDialstring()
        {
            if (this._onDialstringChange != null)
            {
                // The event always reports DIALSTRING_JOIN as its index. Updating the panel's join
                // 81 is left to the subscriber, for example through SetDialstringFeedback.
                this._onDialstringChange(this, new StringEventArgs(DIALSTRING_JOIN, dialString));
            }
        }
    }
}
