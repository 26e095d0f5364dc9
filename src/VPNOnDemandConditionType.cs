namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible on-demand connection conditions.
	/// </summary>
	public enum VPNOnDemandConditionType
	{
		/// <summary>
		/// Values follow declaration order starting at 0.
		/// </summary>
		VPNOnDemandConditionAlways,
		VPNOnDemandConditionNever,
		VPNMatchDomainOnRetry
	}
}
