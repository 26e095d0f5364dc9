/*
 * Cookie acceptance levels numbered 0 to 2, from Never to Always.
 */
namespace Com.Apple.DTConfigKit
{
	public enum SafariAcceptCookiesType
	{
		SafariAcceptsCookies_Never = 0,
    	SafariAcceptsCookies_WhenVisited = 1,
    	SafariAcceptsCookies_Always = 2
		
	}
}
