namespace SelveNor {
	/// <summary>
	/// Notify recipient mode for SelveNor PostMessage API.
	/// </summary>
	public enum NotifyRecipientMode {
		/// <summary>
		/// The explicit values fix the numbers used by the PostMessage API.
		/// </summary>
		DoNotSend = 0,
		SendMessage = 1,
		SendSecureMessage = 2,
		None = DoNotSend,
		Nothing = DoNotSend,
		AllRecipients = SendSecureMessage,
		OnDemand = SendMessage,
		SenderOnly = SendMessage,
	}
}
