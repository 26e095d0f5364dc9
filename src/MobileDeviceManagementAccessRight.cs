/*
 * Each access right is a distinct power of two, so any set of rights fits one integer.
 */
namespace Com.Apple.DTConfigKit
{
	public enum MobileDeviceManagementAccessRight
	{
		/// <summary>
		/// Rights combine by bitwise OR; for example, 1 and 8 give 9.
		/// </summary>
		INSPECT_CONFIGURATION_PROFILES = 1,
		MANAGE_CONFIGURATION_PROFILES = 2,
		CHANGE_PASSWORD = 4,
		ERASE_DEVICE = 8,
		QUERY_DEVICE_INFO = 16,
		QUERY_DEVICE_NETWORK = 32,
		INSPECT_PROVISIONING_PROFILES = 64,
		MANAGE_PROVISIONING_PROFILES = 128,
		INSPECT_APPLICATIONS = 256,
		QUERY_DEVICE_RESTRICTIONS = 512,
		QUERY_DEVICE_SECURITY = 1024,
		APPLY_SETTINGS = 2048,
		MANAGE_APPS = 4096,
	}
}
