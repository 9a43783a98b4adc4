/*
 * Checks IxraVik helpers that need no database: reading an XML license list, Base64 decoding, the
 * web call's error path, DES decryption and the number file kept in the working directory.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using IxraVik;
using Xunit;

namespace Tests
{
    public class IxraVikHelpersTests
    {
        [Fact]
        public void DesirializeList_ReadsEveryRecord_AndEmptyTextGivesNull()
        {
            // The second record lacks PRODUCT, LICENSECOUNT and other elements; a missing string
            // element comes back as an empty string.
            string xml = "<ArrayOfLicenseModel>" +
                "<LicenseModel><GUID_>g1</GUID_><RECORD>1</RECORD><PRODUCT>pos</PRODUCT><LICENSECOUNT>3</LICENSECOUNT></LicenseModel>" +
                "<LicenseModel><GUID_>g2</GUID_><RECORD>2</RECORD><MACADD>MAC Address: 00:1A</MACADD></LicenseModel>" +
                "</ArrayOfLicenseModel>";
            var list = toolsUtil.DesirializeList(xml);
            Assert.Equal(2, list.Count);
            Assert.Equal("g1", list[0].GUID_);
            Assert.Equal(3, list[0].LICENSECOUNT);
            Assert.Equal("", list[1].PRODUCT);
            Assert.Equal("MAC Address: 00:1A", list[1].MACADD);
            // Empty input gives null, not an empty list.
            Assert.Null(toolsUtil.DesirializeList(""));
        }

        [Fact]
        public void DecodeFrom64_GivesTheAsciiText()
        {
            Assert.Equal("Hello", toolsUtil.DecodeFrom64("SGVsbG8="));
        }

        [Fact]
        public void OpenWeb_OutsideAWebHost_TakesItsErrorPath()
        {
            string value, errmsg;
            // Without a web host openWeb returns false, leaves value empty and puts the reason in
            // errmsg.
            Assert.False(toolsUtil.openWeb(out value, out errmsg));
            Assert.Equal("", value);
            Assert.NotEqual("", errmsg);
        }

        [Fact]
        public void Decrypt_ReadsTextEncryptedWithTheCallersKey()
        {
            // Key and IV are eight ASCII bytes each, as DES requires; the provider defaults to CBC
            // with PKCS7 padding, and Decrypt takes the same key and IV strings to undo it.
            DESCryptoServiceProvider des = new DESCryptoServiceProvider();
            ICryptoTransform encryptor = des.CreateEncryptor(Encoding.ASCII.GetBytes("k3y4T3st"), Encoding.ASCII.GetBytes("1v4T3st!"));
            byte[] plain = Encoding.UTF8.GetBytes("INSTALLATION 2026");
            string crypted = Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            Assert.Equal("INSTALLATION 2026", Err.Decrypt(crypted, "k3y4T3st", "1v4T3st!"));
        }

        [Fact]
        public void UpdateNumberFile_ReadsTheNextNumber_StartsAMissingFile_AndKeepsAnUnreadableOne()
        {
            const string fileName = "tranServisSaticiRefNumara.txt";
            // read returns the stored number plus one, padded to eight digits: 41 gives 00000042.
            ClassJson.UpdateNumberFile("write", "41");
            Assert.Equal("00000042", ClassJson.UpdateNumberFile("read", null));

            ClassJson.UpdateNumberFile("write", "4x");
            // A non-numeric stored value makes read throw FormatException and leaves the file
            // unchanged.
            Assert.Throws<FormatException>(() => ClassJson.UpdateNumberFile("read", null));
            Assert.Equal("4x", File.ReadAllText(fileName));

            File.Delete(fileName);
            // With no file, read answers 00000001 and creates the file holding 1; the final Delete
            // removes it again.
            Assert.Equal("00000001", ClassJson.UpdateNumberFile("read", null));
            Assert.Equal("1", File.ReadAllText(fileName));
            File.Delete(fileName);
        }
    }
}
