namespace NorveNex.UI
{
    public enum MessageCategory
	{
		PharmacyMessage,
		PharmacyImage,
		PharmacyPdfOrTxtFile,
		Outgoing,
		OutgoingImage,
		SendingOutgoing,
		SendingOutgoingImage,
		FailedToSendOutgoingImage,
		FailedToSend,
		LoadMoreMessages,
		TimeBreak
	}
}
