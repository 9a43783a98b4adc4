/*
 * Plain data holders for a login and a database connection: Setting groups a user name and
 * password with a TFirmInfo of firm numbers and a TConnInfo, and TConnInfo turns its four fields
 * into a SqlClient connection string. SqlServerDAL keeps one Setting per instance and reads its Db
 * value when it builds or reports the connection string.
 */
using System.Configuration;
using System.Linq;
using System.Data.SqlClient;
using System.Net.NetworkInformation;
using Newtonsoft.Json;
using System.Diagnostics;
using System.ServiceProcess;
namespace IxraVik
{
    public class Setting
    {
        private string userName;
        private string userPass;

        private TFirmInfo firmInfo;
        /// <summary>
        /// TConnInfo is a struct, so Db hands back a copy; to change one field, a whole new value
        /// must be assigned back, as SqlServerDAL.Connection does.
        /// </summary>
        private TConnInfo dbInfo;

        [DebuggerHidden]
        public Setting()
        {
        }
        public string UserName
        {
            [DebuggerHidden]
            get { return userName; }
            [DebuggerHidden]
            set { userName = value; }
        }
        public string UserPass
        {
            [DebuggerHidden]
            get { return userPass; }
            [DebuggerHidden]
            set { userPass = value; }
        }



        public TFirmInfo FirmInfo
        {
            [DebuggerHidden]
            get { return firmInfo; }
            [DebuggerHidden]
            set { firmInfo = value; }
        }
        public TConnInfo Db
        {
            [DebuggerHidden]
            get { return dbInfo; }
            [DebuggerHidden]
            set { dbInfo = value; }
        }
    }

    public class TFirmInfo
    {
        private int firmnr;
        private int firmdnmnr;
        private string logoDb;

        public int Firmnr
        {
            [DebuggerHidden]
            get { return firmnr; }
            [DebuggerHidden]
            set { firmnr = value; }
        }

        public int Firmdnmnr
        {
            [DebuggerHidden]
            get { return firmdnmnr; }
            [DebuggerHidden]
            set { firmdnmnr = value; }
        }

        public string logodb
        {
            [DebuggerHidden]
            get { return logoDb; }
            [DebuggerHidden]
            set { logoDb = value; }
        }

        [DebuggerHidden]
        public TFirmInfo()
        {
        }

    }

    public struct TConnInfo
    {
        public string Name;
        public string Password;
        public string ServerName;
        public string DatabaseName;

        [DebuggerHidden]
        public override string ToString()
        {
            // Values are joined as given, with no quoting; null fields add nothing, so a default
            // TConnInfo yields Database=;Server=;Uid=;Pwd=;Connection Timeout=0. A timeout of 0
            // makes SqlClient wait without limit while opening.
            return string.Concat(new string[]
            {
                        "Database=",
                        this.DatabaseName,
                        ";Server=",
                        this.ServerName,
                        ";Uid=",
                        this.Name,
                        ";Pwd=",
                        this.Password,
                        ";Connection Timeout=0"
            });
        }
    }
}
