namespace NorveNex.UI.Security.PinScreen
{
    // Values the PIN keypad (PinKeypadUtilities.SetupKeypad) reports for its non-digit keys
    public enum Key
    {
        Backspace = 127
    }
}
