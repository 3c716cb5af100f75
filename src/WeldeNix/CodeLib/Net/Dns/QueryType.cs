namespace WeldeNix.CodeLib.Net.Dns
{
	/// <summary>
	/// The type of resource record a dns query asks for.
	/// </summary>
	public enum QueryType : ushort
	{
		MX = 15
	}
}
