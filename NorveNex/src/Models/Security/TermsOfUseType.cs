/*
 * Terms kinds: SMSTerms is 0 and TermsOfUse is 1.
 */
namespace NorveNex.Models.Security
{
    public enum TermsOfUseType
    {
        SMSTerms = 0,
        TermsOfUse
    }
}
