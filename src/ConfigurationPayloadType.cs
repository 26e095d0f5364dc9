namespace Com.Apple.DTConfigKit
{
	/// <summary>
	/// Enumeration values of possible payload types.
	/// </summary>
	public enum ConfigurationPayloadType
	{
		/// <summary>
		/// Order determines the underlying integer values, so append new kinds rather than
		/// inserting them.
		/// </summary>
		General,
		Passcode,
		Restrictions,
		WiFi,
		VPN,
		Email,
		Exchange,
		LDAP,
		CalDAV,
		SubscribedCalendar,
		CardDAV,
		WebClip,
		Credentials,
		SCEP,
		MobileDeviceManagement,
		Advanced
	}
}
