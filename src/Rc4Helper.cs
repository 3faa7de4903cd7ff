/*
 * Turns strings into base64 RC4 ciphertext and back; both directions share one RC4 routine, since
 * XOR with the same keystream undoes itself.
 */
using System;
using System.Text;

// RC4 over the UTF-8 text, stored as base64
public class Rc4Helper {

	private const string KEY = "CandyCookieCrush";

	public static string EncodeRC4(string str) {
		return Convert.ToBase64String(RC4(Encoding.UTF8.GetBytes(str)));
	}

	/// <summary>
	/// Throws FormatException when the input is not valid base64.
	/// </summary>
	public static string DecodeRC4(string str) {
		return Encoding.UTF8.GetString(RC4(Convert.FromBase64String(str)));
	}

	/// <summary>
	/// The state table is rebuilt from the key on every call, so each message starts at the same
	/// keystream position.
	/// </summary>
	private static byte[] RC4(byte[] data) {
		byte[] key = Encoding.UTF8.GetBytes(KEY);
		byte[] s = new byte[256];
		for (int i = 0; i < 256; i++) {
			s[i] = (byte)i;
		}
		for (int i = 0, j = 0; i < 256; i++) {
			j = (j + s[i] + key[i % key.Length]) & 255;
			Swap(s, i, j);
		}
		byte[] result = new byte[data.Length];
		for (int n = 0, i = 0, j = 0; n < data.Length; n++) {
			i = (i + 1) & 255;
			j = (j + s[i]) & 255;
			Swap(s, i, j);
			result[n] = (byte)(data[n] ^ s[(s[i] + s[j]) & 255]);
		}
		return result;
	}

	private static void Swap(byte[] s, int i, int j) {
		byte t = s[i];
		s[i] = s[j];
		s[j] = t;
	}
}
