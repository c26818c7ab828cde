namespace NorveNex.UI.Refill
{
    /// <summary>
    /// What ICustomAlert.ShowCustomAlert returns: the index of the button the user pressed (btn1, btn2, btn3), as the
    /// inactive-medication alert of the refill list names them.
    /// </summary>
    public static class CustomAlert
    {
        public const int Dismiss = 0;
        public const int MoreInfo = 1;
        public const int MessageMyPharmacist = 2;
    }
}
