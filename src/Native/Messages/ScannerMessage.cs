namespace Evtetro.WMS.Native.Messages
{
	/// <summary>
	/// Every non-empty scan is sent through MessagingCenter under "ScannerMessage". Message is the
	/// scanned text.
	/// </summary>
	public class ScannerMessage
	{
		public ScannerMessage(string message)
		{
			Message = message;
		}

		public string Message { get; private set; }
	}
}
