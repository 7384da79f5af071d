using ZENLETIX.WebSocketServerLIB.EventArguments;
using System;
using System.Runtime.CompilerServices;

namespace ZENLETIX.WebSocketServerLIB.SmartComponents
{
    ///<summary>
    ///KeypadComponent - 
    ///Smart Component that can function as a digital keypad
    ///This component extends the main <see cref="SmartComponent" /> class and adds
    /// additional DIGITAL and SERIAL components specific for a keypad.
    ///</summary>
    public class KeypadComponent : SmartComponent
    {
        /// <summary>
        /// MAX_DIGITS
        /// </summary>
        public const ushort MAX_DIGITS = 12;
        /// <summary>
        /// DISABLE_JOIN
        /// </summary>
        public const ushort DISABLE_JOIN = 1;
        /// <summary>
        /// HIDE_JOIN
        /// </summary>
        public const ushort HIDE_JOIN = 2;
        /// <summary>
        /// DIGIT_BASE
        /// </summary>
        public const ushort DIGIT_BASE = 100;
        /// <summary>
        /// DIGIT_TEXT_MAIN_BASE
        /// </summary>
        public const ushort DIGIT_TEXT_MAIN_BASE = 120;
        /// <summary>
        /// DIGIT_TEXT_ALPHA_BASE
        /// </summary>
        public const ushort DIGIT_TEXT_ALPHA_BASE = 140;

        private DigitalEventHandler _onDigitSignalChange;
        /// <summary>
        /// OnDigitSignalChange
        /// </summary>
        public event EventArguments.DigitalEventHandler OnDigitSignalChange
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                _onDigitSignalChange += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                _onDigitSignalChange -= value;
            }
        }


        /// <summary>
        /// SetDigitText - set text for a button
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Text"></param>
        public virtual void SetDigitTextMain(ushort Index, string Text)
        {
            // Index 0 is accepted here and maps to the base join itself (120 or 140). Index is
            // unsigned, so the lower bound always holds.
            if (Index >= 0 && Index <= MAX_DIGITS)
                SetSerialFeedback((ushort)(DIGIT_TEXT_MAIN_BASE + Index), Text);
        }

        /// <summary>
        /// SetDigitTextAlpha - set alpha text for a button
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="Text"></param>
        public void SetDigitTextAlpha(ushort Index, string Text)
        {
            if (Index >= 0 && Index <= MAX_DIGITS)
                SetSerialFeedback((ushort)(DIGIT_TEXT_ALPHA_BASE + Index), Text);
        }

        /// <summary>
        /// SetDigitFeedback
        /// </summary>
        /// <param name="Index"></param>
        /// <param name="State"></param>
        public virtual void SetDigitFeedback(ushort Index, ushort State)
        {
            // There is no range check, so any index maps to join 100 + Index. For example, digit 5
            // maps to join 105.
            SetDigitalFeedback((ushort)(DIGIT_BASE + Index), State);
        }

        /// <summary>
        /// SetDisableFeedback
        /// </summary>
        /// <param name="State"></param>
        public void SetDisableFeedback(ushort State)
        {
            SetDigitalFeedback(DISABLE_JOIN, State);
        }

        /// <summary>
        /// SetHideFeedback
        /// </summary>
        /// <param name="State"></param>
        public void SetHideFeedback(ushort State)
        {
            SetDigitalFeedback(HIDE_JOIN, State);
        }

        
        /// <summary>
        /// Override VIRTUAL method to tunnel on digital change for 
        /// the Keypad component
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        protected override void Digitals_OnSignalChange(object sender, DigitalEventArgs args)
        {
            // The generic digital event is raised first, then the digit-specific one.
            base.Digitals_OnSignalChange(sender, args);

            // Button numbers are relative to DIGIT_BASE. For example, join 103 is button 3. Joins
            // below 100 give a zero or negative number and are filtered out.
            int buttonNumber = args.Index - DIGIT_BASE;

            // Only buttons 1 to 12 raise OnDigitSignalChange, so join 100 itself raises nothing.
            if (buttonNumber > 0 && buttonNumber <= MAX_DIGITS)
            {
                if (this._onDigitSignalChange != null)
                    this._onDigitSignalChange(this, new DigitalEventArgs((ushort)buttonNumber, args.Payload));
            }
        }
    }
}
