using System.Security.Cryptography;


namespace Dorvara.Licensing.LicenseServer
{
	internal static class RijndaelConstants
	{
		// can be any string
		internal const string PassPhrase = "<pass-phrase>"; 

		// can be any string
		internal const string SaltValue = "<salt-value>"; 
		
		// must be 16 bytes
		internal const string InitVector = "<init-vector-16>";  
		
		// can be any number
		internal const int PasswordIterations = 1; 
		
		// can be "MD5" or "SHA1" 
		internal const string HashAlgorithm = "SHA1"; 
		
		// needs to be 128
		internal const int KeySize = 128;
	}
}
