namespace Com.Apple.DTConfigKit
{
    /// <summary>
    /// This class is used to contain information about an EAP Wireless Certificate configuration.<br/><br/>
    /// </summary> 
    public class EAPWirelessEAPCertificate
    {
        public EAPWirelessEAPCertificate()
        {
        }
    }
}
