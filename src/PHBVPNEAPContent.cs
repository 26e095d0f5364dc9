/*
 * Holds the EAP settings for a VPN payload. As written it stores no state: it ignores the
 * dictionary it is built from and serializes to an empty dictionary.
 */
using System.Collections.Generic;

namespace Com.Apple.DTConfigKit
{
    /// <summary>
    /// VPN EAP Content Management
    /// </summary>
    public class PHBVPNEAPContent : PropertyNotificationBase
    {
        #region Constructor
        public PHBVPNEAPContent()
        {
        }

        /// <summary>
        /// The dictionary argument is neither read nor stored.
        /// </summary>
        public PHBVPNEAPContent(IDictionary<object, object> dict)
        {
        }
        #endregion

        #region ToDictionary
        /// <summary>
        /// EAP Content ToDictionary
        /// </summary>
        /// <returns></returns>
        public IDictionary<object, object> ToDictionary()
        {
            // A new empty dictionary on every call; VPNPayload writes it out as the EAP entry.
            IDictionary<object, object> _toDictionary = new Dictionary<object, object>();

            return _toDictionary;
        }
        #endregion
    }
}
