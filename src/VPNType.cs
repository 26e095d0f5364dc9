namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible vpn connection types.
	/// </summary>
	public enum VPNType
	{
		/// <summary>
		/// Values 0 to 9 follow declaration order. The custom type is fixed at 99, so new entries
		/// can be added below it without colliding.
		/// </summary>
		VPNTypeL2TPType,
		VPNTypePPTPType,
		VPNTypeCiscoType,
		VPNTypeCiscoAnyConnectType,
		VPNTypeJuniperSSLType,
		VPNTypeF5SSLType,
		VPNTypeSonicWALLSSLType,
		VPNTypeArubaSSLType,
		VPNTypeCheckPointSSLType,
		VPNTypeOpenVPNSSLType,
		VPNTypeCustomSSLType = 99,
	}
}
