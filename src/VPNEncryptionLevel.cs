namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible encryption levels.
	/// </summary>
	public enum VPNEncryptionLevel
	{
		/// <summary>
		/// Values follow declaration order starting at 0.
		/// </summary>
		VPNNoEncryption,
		VPNAutoEncryption,
		VPNManualEncryption
	}
}
