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
		TimeBreak,
		// The names the send path gives the same states once the server has answered.
		SentOutgoingMessage = Outgoing,
		SentOutgoingImageMessage = OutgoingImage,
		FailedToSendOutgoingMessage = FailedToSend,
		FailedToSendOutgoingImageMessage = FailedToSendOutgoingImage
	}
}
