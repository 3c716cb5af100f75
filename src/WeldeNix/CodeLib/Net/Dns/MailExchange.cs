namespace WeldeNix.CodeLib.Net.Dns
{
	/// <summary>
	/// A class to store information regarding a single mail exchanger.
	/// Required for working with smtp mail clients.
	/// </summary>
	public class MailExchange
	{
		/// <summary>
		/// Lower values are preferred when choosing a mail exchanger.
		/// </summary>
		public ushort Preference;
		public string HostName;
	}
}
