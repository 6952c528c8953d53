namespace LogAnalyzer.Grabbers
{
	/// <summary>
	/// Provides data for the NewStringIncoming event.
	/// </summary>
	public class NewStringIncomingEventArgs
	{
		/// <summary>
		/// Contains incoming string.
		/// </summary>
		private string _incomingString = "";

		/// <summary>
		/// Initializes a new instance of the NewStringIncomingEventArgs class.
		/// </summary>
		/// <param name="incomingString">Incoming string.</param>
		public NewStringIncomingEventArgs(string incomingString)
		{
			// Stored as given, so a null argument stays null; only the field initializer supplies
			// an empty string.
			this._incomingString = incomingString;
		}

		/// <summary>
		/// Gets the incoming string.
		/// </summary>
		/// <value>The incoming string.</value>
		public string IncomingString
		{
			get
			{
				return this._incomingString;
			}
		}
	}
}
