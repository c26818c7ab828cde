/*
 * Kinds of legal document, with Unknown as the zero default.
 */
namespace NorveNex.Models.GlobalID
{
    public enum LegalDocumentType
	{
		Unknown = 0,
		TermsOfUse,
		PrivacyPolicy,
		Copyright
	}
}
