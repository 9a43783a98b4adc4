/*
 * Helpers for reading license data and machine details. XML text is turned into LicenseModel
 * lists, a configured "url" setting is read and Base64-decoded, and the first usable network
 * adapter's hardware address is formatted as text. The methods share only the one cached
 * XmlSerializer, and each can be called on its own in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace IxraVik
{
    public class toolsUtil
    {
        /// <summary>
        /// Built once and reused, because creating an XmlSerializer for a type is costly; every
        /// call to DesirializeList goes through this instance.
        /// </summary>
        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(List<LicenseModel>));

        public static List<LicenseModel> DesirializeList(string data)
        {
            // Null or empty input returns null, not an empty list, so callers must check for null.
            if (string.IsNullOrEmpty(data)) { return null; }
            using (var input = new System.IO.MemoryStream())
            {
                byte[] byteData = System.Text.Encoding.UTF8.GetBytes(data);
                input.Write(byteData, 0, byteData.Length);
                // Rewinds after writing, or the reader would start at the end of the stream and
                // find no XML.
                input.Position = 0;
                // DTDs are refused and no external resources are resolved; a document that carries
                // a DTD throws instead of loading.
                var readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = System.Xml.XmlReader.Create(input, readerSettings))
                {
                    var result = (List<LicenseModel>)_serializer.Deserialize(reader);
                    return result;
                }
            }
        }

      
        public static string DecodeFrom64(string encodedData)
        {
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            // Decodes the bytes as ASCII, so any byte above 0x7F comes out as '?'.
            return System.Text.Encoding.ASCII.GetString(encodedDataAsBytes);
        }

        public static bool openWeb(out string value, out string errmsg)
        {
            bool result = false;
            value = "";
            errmsg = "";

            try
            {
                // Any failure in this block, such as an unreadable file or a missing "url" key
                // that makes Settings["url"] null, is caught below and reported through errmsg.
                System.Configuration.Configuration rootWebConfig = System.Web.Configuration.WebConfigurationManager.OpenWebConfiguration(@"\config\Database.config");

                string getValue = rootWebConfig.AppSettings.Settings["url"].Value;
                // An empty setting leaves result false and value "" without setting an error
                // message.
                if (getValue.Length > 0)
                {
                    result = true;
                    // Decoded three times in a row, so each pass's text must itself be valid
                    // Base64 or FormatException ends in the catch.
                    value = toolsUtil.DecodeFrom64(toolsUtil.DecodeFrom64(toolsUtil.DecodeFrom64(getValue)));
                }
            }
            catch(Exception ex)
            {
                errmsg = ex.Message;
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Returns "" when no adapter qualifies, otherwise one label for the first adapter kept.
        /// </summary>
        public static string GetMyMacAddress_()
        {
            string macAddress = "";
            System.Net.NetworkInformation.NetworkInterface[] nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
            int i = 0;
            while (i < nics.Length)
            {
                System.Net.NetworkInformation.NetworkInterface nic = nics[i];
                // Tunnel adapters and adapters with no hardware address, such as loopback, are
                // skipped.
                if (System.Net.NetworkInformation.NetworkInterfaceType.Tunnel == nic.NetworkInterfaceType)
                {
                    i++;
                    continue;
                }
                System.Net.NetworkInformation.PhysicalAddress PhysicalAddress = nic.GetPhysicalAddress();
                if (string.IsNullOrEmpty(PhysicalAddress.ToString()))
                {
                    i++;
                    continue;
                }
                // Each byte becomes two uppercase hex digits joined by colons, e.g. bytes 00 1A 2B
                // 3C 4D 5E give "MAC Address: 00:1A:2B:3C:4D:5E".
                macAddress = string.Concat(macAddress, string.Format("MAC Address: {0}", string.Join(":", PhysicalAddress.GetAddressBytes().Select(z => z.ToString("X2")).ToArray())));
                break;
            }

            return macAddress;
        }
    }

}
