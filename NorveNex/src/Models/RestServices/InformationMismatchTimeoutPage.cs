namespace NorveNex.Models.RestServices
{
    /// <summary>
    /// Names the wait page shown after too many attempts (AdvancedResponse.HandleResponse builds it as a
    /// BaseWizardPage with a CountDownTimerContentArea); its texts are the InformationMismatchTimeoutPage_* resources.
    /// </summary>
    public static class InformationMismatchTimeoutPage
    {
    }
}
