/*
 * Entry subclass, so typed text still passes through the inherited quote and ASCII cleanup, with
 * plain settable options for date limits, border style and picker mode.
 */
using System;
namespace NorveNex.UI.ReusableControls
{
    public class EVVORIODatePickerEntry : EVVORIOEntry
    {
        /// <summary>
        /// These are plain properties, not bindable ones, so changing them raises no
        /// property-changed event.
        /// </summary>
        public bool IsDateOfBirthField { get; set; }
        public bool HasiOSDoneButton { get; set; }
        public DateTime MinimumDate { get; set; }
        public DateTime MaximumDate { get; set; }
        public BorderStyleEnum BorderStyle { get; set; }
        public ModeEnum DatePickerMode { get; set; }
        public enum BorderStyleEnum
        {
            None,
            Line,
            Bezel,
            RoundRect
        }
        public enum ModeEnum
        {
            Date,
            DateAndTime,
            CountDownTimer,
            Time
        }
    }
}
