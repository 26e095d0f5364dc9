namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible machine authentication types.
	/// </summary>
	public enum VPNMachineAuthenticationType
	{
		/// <summary>
		/// The certificate type is 0, the default.
		/// </summary>
		VPNCertificateType,
		VPNSharedSecretType,
	}
}
