/*
 * Messaging message kinds numbered from 1, from Beacon to PatientMessage at 7.
 */
namespace NorveNex.Models.Messaging
{
    public enum MessageType
	{
		Beacon = 1,
		Quiz,
		QuizResponse,
		SecureMessage,
		SMS,
		Voice,
		PatientMessage
	}
}
