namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible user authentication types.
	/// </summary>
	public enum EnterpriseVPNAuthenticationType
	{
		/// <summary>
		/// Password is 0 and Certificate is 1, following declaration order.
		/// </summary>
		Password,
		Certificate
	}
}
