namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible auto removable types.
	/// </summary>
	public enum ProfileAutoRemovableType
	{
		/// <summary>
		/// Never is 0, the default for an unset field.
		/// </summary>
		ProfileAutoRemovable_Never,
		ProfileAutoRemovable_OnDate,
		ProfileAutoRemovable_AfterInterval
	}
}
