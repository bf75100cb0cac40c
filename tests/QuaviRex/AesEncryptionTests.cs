using QuaviRex.Helpers;
using Xunit;

namespace Tests.QuaviRexTests
{
	/// <summary>
	/// Passwords kept in the settings as hex of their AES cipher text (App.BasicEncrypt and
	/// BasicDecrypt, the sync settings).
	/// </summary>
	public class AesEncryptionTests
	{
		// Text whose UTF-8 length is not a multiple of 16 is padded with zeros, which are cut off again.
		[Theory]
		[InlineData("pässwörd")]
		[InlineData("0123456789abcdef")]
		public void PasswordReadsBackFromHex(string sPassword)
		{
			byte[] key = new byte[32];
			byte[] iv = new byte[16];
			for (int i = 0; i < key.Length; i++)
				key[i] = (byte)(i * 7 + 1);

			string sHex = AesEncryptionHelper.ToHexString(AesEncryptionHelper.EncryptString(sPassword, key, iv));

			Assert.Matches("^([0-9A-F]{32})+$", sHex);
			Assert.Equal(sPassword, AesEncryptionHelper.DecryptString(AesEncryptionHelper.FromHexString(sHex.ToLower()), key, iv));
		}
	}
}
