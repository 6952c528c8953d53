namespace LogAnalyzer.Grabbers
{
	//
	// Summary:
	//     Provides data for the NewStringIncoming event.
	public class NewStringIncomingEventArgs
	{
		//
		// Summary:
		//     Contains incoming string.
		private string _incomingString = "";

		//
		// Summary:
		//     Initializes a new instance of the NewStringIncomingEventArgs class.
		//
		// Parameters:
		//   incomingString:
		//     Incoming string.
		public NewStringIncomingEventArgs(string incomingString)
		{
			// Stored as given, so a null argument stays null; only the field initializer supplies
			// an empty string.
			this._incomingString = incomingString;
		}

		//
		// Summary:
		//     Gets the incoming string.
		//
		// Returns:
		//     The incoming string.
		public string IncomingString
		{
			get
			{
				return this._incomingString;
			}
		}
	}
}
