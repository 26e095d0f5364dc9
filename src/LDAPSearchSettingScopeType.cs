/*
 * LDAP search scopes numbered 0 to 2, from Base to SubTree.
 */
namespace Com.Apple.DTConfigKit
{
	public enum LDAPSearchSettingScopeType
	{
		Base   = 0,
    	OneLevel  = 1,
    	SubTree    = 2
	}
}
