/*
 * Builds license text, writes it to a file encrypted with Rijndael using the class's fixed Key and
 * IV, and reads it back to check it. GenerateKey builds one comma-separated line with five fields:
 * the product name plus today's date, a new GUID, the license type label, the expiry date or NO
 * EXPIRATION, and the renewal date or NO RENEWAL. IsLicenseValid decrypts the file, requires the
 * text to begin with "IxdaNix", and compares the fourth field with today. In both check methods
 * any exception gives false.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace IxdaNix
{
	internal class LicenseKey
	{
		private static byte[] Key = Encoding.ASCII.GetBytes("KEY_PLACEHOLDER_");
		private static byte[] IV = Encoding.ASCII.GetBytes("IV_PLACEHOLDER__");
		
		/// <summary>
		/// GenerateKey indexes this array by the numeric value of LicenseType, so the entries must
		/// stay in the same order as that enum.
		/// </summary>
		private static string[] licenseTypes = new string[]{"Beta License", "Release License", "Subscription License", "Site License", "Suite License", "Free Product License Beta", "Free Product License Advertising", "Free Product License Award"};
		
		private LicenseKey(){}
		
		internal static string GenerateKey(LicenseType type, object expires, object renewalDate)
		{
			string productName = "IxdaNix";
			if(type == LicenseType.Beta)
				productName = "IxdaNixBeta1";

			// The date uses the current culture's short format, and IsLicenseValid reads such
			// dates back with DateTime.Parse.
			string key = productName + " " + DateTime.Today.ToShortDateString() + ",";
			
			key += Guid.NewGuid().ToString() + ",";
						
			key += licenseTypes[(int)type] + ",";
			
			// The expires and renewalDate arguments must be null or boxed DateTime values, because
			// any other type makes the cast throw.
			if(expires != null)
				key += ((DateTime)expires).ToShortDateString() + ",";
			else
				key += "NO EXPIRATION,";

			if(renewalDate != null)
				key += ((DateTime)renewalDate).ToShortDateString();
			else
				key += "NO RENEWAL";
			
			return key;
		}

		
		internal static void WriteToFile(string filename, string Data)
		{
			using(FileStream FS = new FileStream(filename, FileMode.Create, FileAccess.Write))
			{
				RijndaelManaged RM = new RijndaelManaged();
				ICryptoTransform CT = RM.CreateEncryptor(Key, IV);
				using(CryptoStream CS = new CryptoStream(FS, CT, CryptoStreamMode.Write))
				{
					using(StreamWriter SW = new StreamWriter(CS))
					{
						SW.Write(Data);
					}
				}
			}
		}

		internal static string ReadFromFile(string filename)
		{
			using(FileStream FS = new FileStream(filename, FileMode.Open, FileAccess.Read))
			{
				RijndaelManaged RM = new RijndaelManaged();
				ICryptoTransform CT = RM.CreateDecryptor(Key, IV);
				using(CryptoStream CS = new CryptoStream(FS, CT, CryptoStreamMode.Read))
				{
					using(StreamReader SR = new StreamReader(CS))
					{
						return SR.ReadToEnd();
					}
				}
			}
		}

		internal static bool IsLicenseFile(string filename)
		{
			try
			{
				string data = ReadFromFile(filename);

				// Text that does not decrypt, or does not start with the product prefix, does not
				// count as a license.
				return data.StartsWith("IxdaNix");
			}
			catch
			{
				return false;
			}
		}

		internal static bool IsLicenseValid(string filename)
		{
			try
			{
				if(IsLicenseFile(filename) == false)
					return false;

				string data = ReadFromFile(filename);

				// parts[3] is the expiry field. For text ending ",Release License,NO EXPIRATION,NO
				// RENEWAL" it is " NO EXPIRATION", so the license is valid. A file with fewer than
				// four fields throws, and the method returns false.
				string[] parts = data.Split(new char[]{','});

				//Check the expiration
				if(parts[3].ToUpper().Trim(new char[]{' '}) == "NO EXPIRATION")
					return true;
				else
					return (DateTime.Parse(parts[3].Trim(new char[]{' '})) >= DateTime.Today);
			}
			catch(System.Exception)
			{
				return false;
			}
		}
	}
}
