namespace WeldeNix.CodeLib.Net.Dns
{
	/// <summary>
	/// The class of a dns query.
	/// </summary>
	public enum QueryClass : ushort
	{
		Internet = 1
	}
}
