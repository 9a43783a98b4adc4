/*
 * Gates use of a COM-visible application object behind a registry activation value and passes
 * connection, login and query calls to one shared SQL Server data-access object. ActivationCheck
 * reads a stored string from the current user's registry, DES-decrypts it with the nested
 * decryptor and compares the result with a volume serial number fetched through WMI. Any exception
 * or missing value makes it return false. LoginEx opens the data-access object before logging in
 * and records the outcome in a static flag. Close disposes the data-access object shared by every
 * instance.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Text;
using System.Management;

namespace AlbeVio
{
    [ClassInterface(ClassInterfaceType.None)]
    public class VelmevikApplication : IVelmevikApplication
    {
        /// <summary>
        /// Static, so a login result from any instance is visible to all of them until the next
        /// LoginEx.
        /// </summary>
        public static bool isLogin;
        public VelmevikApplication()
        {
            // Assigns the static field, so each construction replaces the object shared by all
            // instances.
            objSqlServerDAL = SqlServerDAL.GetInstance();
        }

        public bool ActivationCheck()
        {
            RegistryKey rKey = Registry.CurrentUser.OpenSubKey("software\\calnoro\\barpaso", true);
            string alanVal = string.Empty;
            try
            {
                // The read is inside the try, so a missing key (null rKey) throws here and the
                // catch returns false.
                alanVal = (string)rKey.GetValue("Status");
                if (rKey != null)
                    rKey.Close();
            }
            catch (Exception exc)
            {
                return false;
            }
            // A null or empty status both mean not activated.
            if (alanVal != null)
            {
                if (alanVal == "")
                {
                    return false;
                }
            }
            else
            {
                return false;
            }


            DesDecryptor enDeType = new DesDecryptor();

            enDeType.desKey = "<DES_KEY>";
            enDeType.desIv = "<DES_IV>";

            Func<string, string> GetDiskSerial = getDiskId;
            Func<string, string> DeCrypt = enDeType.Decrypt;

            try
            {
                // Activation holds only when the decrypted text equals the serial string exactly,
                // by case-sensitive ordinal comparison. A decryption failure, such as invalid
                // Base64, is caught below and returns false.
                if (GetDiskSerial("eh").Equals(DeCrypt(alanVal)))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        public void Close()
        {
            objSqlServerDAL.Dispose();
        }

        public bool isConnection()
        {
            return objSqlServerDAL.isConnection();
        }

        public void ConnectionEx(string Username, string Password, string Databasename, string Servername)
        {
            objSqlServerDAL.ConnectionEx(Username, Password, Databasename, Servername);
        }

        public bool LoginEx(string Username, string Password, int Firmnum, int Firmdnmnum, int Reserved)
        {
            // Open always runs before Login, on every call.
            objSqlServerDAL.Open();
            isLogin = objSqlServerDAL.Login(Username, Password, Firmnum, Firmdnmnum);
            return isLogin;
        }

        public int putData(string Query)
        {
            return objSqlServerDAL.PutDataTable(Query);
        }

        /// <summary>
        /// A null or empty drive falls back to "C", which gives the WMI path
        /// win32_logicaldisk.deviceid="C:".
        /// </summary>
        private string getDiskId(string strDrive = null)
        {
            if ((strDrive==null) || (strDrive==""))
            {
                strDrive ="C";
            }
            ManagementObject disk = new ManagementObject(@"win32_logicaldisk.deviceid=""" + strDrive + @":""");
            // Get loads the object's properties before VolumeSerialNumber is read. ToString throws
            // if that property is null.
            disk.Get();
            return disk["VolumeSerialNumber"].ToString();
        }

        private string deger { get; set; }

        public void setdeger(string b)
        {
            deger = b;
        }

        public string getDeger
        {
            get { return deger; }
            set { deger = value; }
        }

        public int getMajorVersion
        {
            get { return 2; }
        }


        public int getMinorVersion
        {
            get { return 30; }
        }

        public IData NewDataObject(DataObjectType DataType)
        {
            return new Data(DataType);
        }

        /// <summary>
        /// Shared by every instance, so Close on any one of them disposes it for all.
        /// </summary>
        public static SqlServerDAL objSqlServerDAL;

        private sealed class DesDecryptor
        {
            public string desKey;
            public string desIv;

            /// <summary>
            /// Key and IV are the ASCII bytes of their strings, so DES needs exactly eight bytes
            /// for each. The input must be Base64 ciphertext, and the decrypted bytes are read back
            /// as text. Null or empty input throws ArgumentNullException.
            /// </summary>
            internal string Decrypt(string cryptedString)
            {
                byte[] keyBytes = Encoding.ASCII.GetBytes(desKey);
                byte[] ivBytes = Encoding.ASCII.GetBytes(desIv);
                if (String.IsNullOrEmpty(cryptedString))
                {
                    throw new ArgumentNullException("cryptedString");
                }
                DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
                MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
                CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(keyBytes, ivBytes), CryptoStreamMode.Read);
                StreamReader reader = new StreamReader(cryptoStream);
                return reader.ReadToEnd();
            }
        }
    }
}
