namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values for the various subject name types.
	/// </summary>
	public enum SCEPSubjectAltNameType
	{
		/// <summary>
		/// None is 0, the default for an unset field.
		/// </summary>
		None,
		RFC822Name,
		DNSName,
		URI
	}
}
