namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible proxy configuration methods.
	/// </summary>
	public enum VPNProxyType
	{
		/// <summary>
		/// Values follow declaration order starting at 0.
		/// </summary>
		VPNProxyNone,
		VPNProxyManual,
		VPNProxyAutomatic,
	}
}
