/*
 * Each value equals the day count in its name; zero means unlimited.
 */
namespace Com.Apple.DTConfigKit
{
	public enum ExchangeMailDaysToSync
	{
		Sync_Unlimited = 0,
    	Sync_OneDay = 1,
    	Sync_Three_Days = 3,
    	Sync_One_Week = 7,
    	Sync_Two_Weeks = 14,
    	Sync_One_Month = 31,
		
	}
}
