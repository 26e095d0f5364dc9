/*
 * Parental controls regions numbered 0 to 8 in a fixed order, each name ending in a two-letter
 * country code.
 */
namespace Com.Apple.DTConfigKit
{
	public enum ParentalControlsRegionType
	{
		ParentalControlsRegion_US = 0,
    	ParentalControlsRegion_AU = 1,
    	ParentalControlsRegion_CA = 2,
    	ParentalControlsRegion_DE = 3,
    	ParentalControlsRegion_FR = 4,
    	ParentalControlsRegion_IE = 5,
    	ParentalControlsRegion_JP = 6,
    	ParentalControlsRegion_NZ = 7,
    	ParentalControlsRegion_GB = 8
	}
}
