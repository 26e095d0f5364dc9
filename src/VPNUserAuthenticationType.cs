namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible user authentication types.
	/// </summary>
	public enum VPNUserAuthenticationType
	{
		/// <summary>
		/// The password type is 0, the default.
		/// </summary>
		VPNPasswordType,
		VPNRSASecurIDType
	}
}
