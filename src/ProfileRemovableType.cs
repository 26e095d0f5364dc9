namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible removal types.
	/// </summary>
	public enum ProfileRemovableType
	{
		/// <summary>
		/// Always is 0, the default for an unset field.
		/// </summary>
		ProfileRemovable_Always,
		ProfileRemovable_WithAuthentication,
		ProfileRemovable_Never
	}
}
