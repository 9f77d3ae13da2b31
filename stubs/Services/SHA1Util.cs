// Stands in for the SHA1Util helper: hands on to System.Security.Cryptography.
using System.Security.Cryptography;
using System.Text;

public static class SHA1Util
{
	// Lowercase hex SHA-1 of the string's UTF-8 bytes.
	public static string SHA1HashStringForUTF8String(string s)
	{
		using (SHA1 sha1 = SHA1.Create())
		{
			StringBuilder hex = new StringBuilder();
			foreach (byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(s)))
				hex.Append(b.ToString("x2"));
			return hex.ToString();
		}
	}
}
