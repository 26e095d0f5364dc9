/*
 * Two uint-backed enums: the kind of email account, IMAP or POP, and the authentication method it
 * uses.
 */
namespace Com.Apple.DTConfigKit
{
	public enum EmailAccountType : uint {
		PHBEmailAccountIMAPType = 0,
		PHBEmailAccountPOPType = 1,
	};
	
	public enum EmailAuthenticationType : uint {
		PHBEmailAuthenticationNoneType,
		PHBEmailAuthenticationPasswordType,
		PHBEmailAuthenticationCRAMMD5Type,
		PHBEmailAuthenticationNTLMType,
		PHBEmailAuthenticationHTTPMD5Type,
	};
}
