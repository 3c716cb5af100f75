namespace WeldeNix.CodeLib.Net.Dns
{
	/// <summary>
	/// A class which represents a dns query. It contains all
	/// the neccesary information required for a dns query,
	/// including the domain name, the query type, and the
	/// query class.
	/// </summary>
	public class DnsQuery
	{
		public string DomainName;
		public QueryType QueryType;
		public QueryClass QueryClass;
		/// <summary>
		/// Initiates a new instance of the dnsquery class
		/// with a specified domain name and dns query type
		/// </summary>
		public DnsQuery(string domainName, QueryType qtype)
		{
			DomainName = domainName;
			QueryType = qtype;
			QueryClass = QueryClass.Internet;
		}
		/// <summary>
		/// Initiates a new instance of the dnsquery class
		/// with a specified domain name, dns query type and
		/// dns query class
		/// </summary>
		public DnsQuery(string domainName, QueryType qtype, QueryClass qclass)
		{
			DomainName = domainName;
			QueryType = qtype;
			QueryClass = qclass;
		}
	}
}
