using System;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// AES (CBC) with a key and IV drawn by PBKDF2 (SHA-256) from the password and a random salt; the
/// salt is kept in front of the encrypted text.
/// </summary>
public class Encryption
{
	const int saltLength = 16;
	const int iterations = 10000;

	private string password;

	public Encryption(string a_password)
	{
		password = a_password;
	}

	private Aes CreateAes(byte[] a_salt)
	{
		byte[] keyAndIV = Rfc2898DeriveBytes.Pbkdf2(password, a_salt, iterations, HashAlgorithmName.SHA256, 48);
		Aes aes = Aes.Create();
		aes.Key = keyAndIV[..32];
		aes.IV = keyAndIV[32..];
		return aes;
	}

	public string EncryptToBase64(string a_text)
	{
		byte[] salt = RandomNumberGenerator.GetBytes(saltLength);
		using (Aes aes = CreateAes(salt))
		{
			byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(a_text), aes.IV);
			return Convert.ToBase64String([.. salt, .. cipher]);
		}
	}

	public string DecryptFromBase64(string a_text)
	{
		byte[] data = Convert.FromBase64String(a_text);
		using (Aes aes = CreateAes(data[..saltLength]))
		{
			return Encoding.UTF8.GetString(aes.DecryptCbc(data[saltLength..], aes.IV));
		}
	}
}
