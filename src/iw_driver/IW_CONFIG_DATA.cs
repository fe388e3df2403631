/*
 * Persists per-device calibration bytes in an XML file kept in two folders: the per-user
 * application data folder and the all-users one. Each device element is matched by its HID device
 * path, carries vid and pid attributes, and stores the bytes as uppercase hex text. Saving reloads
 * the file, updates or appends the matching device, then writes both copies. Reading reloads the
 * file and converts the hex text back to bytes. The parsed document lives in a static field shared
 * by all these methods.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Management;
using UsbLibrary;

namespace com.dormetro.iw_driver
{
    public class IW_CONFIG_DATA
    {
        private static string cali_data_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\DORMETRO\\IW_DRIVER_CONFIG";
        private static string common_cali_data_path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\DORMETRO\\IW_DRIVER_CONFIG";

		/// <summary>
		/// Stays null until a file is loaded or add_and_save_config builds a new document; a later
		/// load replaces it only when a file exists.
		/// </summary>
		private static XmlDocument xmlDoc = null;

        public static void add_and_save_config(UsbHidPort usb_data, byte[] cali_data_all_byte)
        {
            try
            {
				if (!Directory.Exists(cali_data_path)){
                    Directory.CreateDirectory(cali_data_path);
                }
				if (!Directory.Exists(common_cali_data_path)){
                    Directory.CreateDirectory(common_cali_data_path);
                }
				// Refreshes xmlDoc from disk, preferring the per-user copy, so the update is
				// applied to what was last saved there.
				load_iw_driver_config();

				XmlNode iw_devices = null;

				if (xmlDoc == null)
				{
					xmlDoc = new XmlDocument();
					iw_devices = xmlDoc.CreateElement("iw_devices");
					xmlDoc.AppendChild(iw_devices);
				}
				
				iw_devices = xmlDoc.SelectSingleNode("//iw_devices");	
				XmlNodeList devices = xmlDoc.SelectNodes("//iw_devices/device");

				XmlNode device =null;
				foreach (XmlNode x in devices)
				{
					if (usb_data.DevicePath == x.Attributes["devicePath"].Value)
					{
						device = x;
						break;
					}
				}

				if (device == null)
				{
					device = xmlDoc.CreateElement("device");
					iw_devices.AppendChild(device);
					XmlAttribute vidAttribute = xmlDoc.CreateAttribute("vid");
					vidAttribute.Value = usb_data.VendorId.ToString();
					device.Attributes.Append(vidAttribute);

					XmlAttribute pidAttribute = xmlDoc.CreateAttribute("pid");
					pidAttribute.Value = usb_data.ProductId.ToString();
					device.Attributes.Append(pidAttribute);

					XmlAttribute devicePathAttribute = xmlDoc.CreateAttribute("devicePath");
					devicePathAttribute.Value = usb_data.DevicePath.ToString();
					device.Attributes.Append(devicePathAttribute);

					// Example: bytes {0x0A, 0xFF} are stored as the text 0AFF.
					device.InnerText = ToHexString(cali_data_all_byte);
				}
				else
				{
					device.InnerText = ToHexString(cali_data_all_byte);
				}
				// Both copies receive identical content; any exception here or earlier is caught
				// and printed to the console, and the calibration is then not saved.
				xmlDoc.Save(cali_data_path + "\\IW_DRIVER_CONFIG.xml");
				xmlDoc.Save(common_cali_data_path + "\\IW_DRIVER_CONFIG.xml");
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
			}
		}

		public static void load_iw_driver_config(){
			
			string filePath = "";
			// The per-user file wins when both exist; when neither exists, xmlDoc keeps whatever
			// it already held.
			if (System.IO.File.Exists(cali_data_path + "\\IW_DRIVER_CONFIG.xml")){
				filePath = cali_data_path + "\\IW_DRIVER_CONFIG.xml";
			}else if (System.IO.File.Exists(common_cali_data_path + "\\IW_DRIVER_CONFIG.xml")){
				filePath = common_cali_data_path + "\\IW_DRIVER_CONFIG.xml";
			}
			
			if (filePath != ""){
				xmlDoc = new XmlDocument();
				xmlDoc.XmlResolver = null;
				xmlDoc.Load(filePath);
			}
		}

		public static byte[] get_cali_data_byte(string devicePath)
		{
			load_iw_driver_config();
			if (xmlDoc == null){
				return null;
			}
			XmlNodeList devices = xmlDoc.SelectNodes("//iw_devices/device");
			foreach (XmlNode x in devices)
			{
				if (devicePath == x.Attributes["devicePath"].Value)
				{
                    // The count of skipped characters is not needed by callers of this method.
                    int discarded;
					return GetBytes(x.InnerText, out discarded);
				}
			}
			return null;
		}

		private static string ToHexString(byte[] bytes)
		{
			string str = string.Empty;
			if (bytes != null)
			{
				StringBuilder str1 = new StringBuilder();
				for (int i = 0; i < bytes.Length; i++)
				{
					str1.Append(bytes[i].ToString("X2"));
				}
				str = str1.ToString();
			}
			return str;
		}
		/// <summary>
		/// Keeps only hex digits, drops a trailing unpaired digit, then parses each pair; e.g. "0A
		/// F" counts the space and the lone F as discarded (2) and yields one byte 0x0A.
		/// </summary>
		private static byte[] GetBytes(string hexString, out int discarded)
		{
			discarded = 0;
			string newString = "";
			foreach (char c in hexString)
			{
				// Check for all UTF-8 hexadecimal characters.
				if (Uri.IsHexDigit(c))
				{
					newString += c;
				}
				else
				{
					discarded++;
				}
			}
			// Check for newString Length = Odd  (cause by discarded)
			if (newString.Length % 2 != 0)
			{
				discarded++;
				newString = newString.Substring(0, newString.Length - 1);
			}

			int byteLength = newString.Length / 2;
			byte[] bytes = new byte[byteLength];
			string hex;
			int j = 0;
			for (int i = 0; i < bytes.Length; i++)
			{
				hex = new String(new Char[] { newString[j], newString[j + 1] });
				bytes[i] = HexToByte(hex);
				j = j + 2;
			}
			return bytes;
		}
		private static byte HexToByte(string hex)
		{
			if (hex.Length > 2 || hex.Length <= 0)
				throw new ArgumentException("hex must be 1 or 2 characters in length");
			return byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
		}
	}
}
