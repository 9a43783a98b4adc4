/*
 * Sets up a SQL Server data-access object and an application object from the connection settings
 * held in an infoBar, then queues JSON-serialized row data as notifications for mobile devices.
 * The constructor must run first: it fills sqlserverdal, which forNotificition queries and writes
 * through, and it sets isLogin to show whether the database opened. Problems with the application
 * connection are logged, not thrown out of the constructor.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

using System.Security.Cryptography.X509Certificates;

using System.Net.Security;

using System.Diagnostics;
using System.IO.Ports;

using Microsoft.Win32;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace IxraVik
{	
	public partial class ClassJson
	{
		private object logoObject;
		/// <summary>
		/// Created along with the instance, but the constructor connects it only when the
		/// connection type contains LOCAL.
		/// </summary>
		private AlbeVio.IVelmevikApplication barCom = new AlbeVio.VelmevikApplication();
		public string date_format_long = "dd.MM.yyyy HH:mm:ss";
		public string date_format_short = "dd.MM.yyyy";

		public SqlServerDAL sqlserverdal;
		public DataSet objDataSet = new DataSet();

		public bool isLogin;

        public infoBar info;

        /// <summary>
        /// isLogin keeps its default false when there are no connection settings or the database
        /// fails to open. It becomes true once the database opens, even if the application
        /// connection below throws.
        /// </summary>
        public ClassJson()
        {
            sqlserverdal = GetDataAccess();
            info = new infoBar();

            if (info.sqlconstringbuilder == null)
            {
                return;
            }

            ConfigureConnection(sqlserverdal, info.sqlconstringbuilder.UserID, info.sqlconstringbuilder.Password, info.sqlconstringbuilder.InitialCatalog, info.sqlconstringbuilder.DataSource);
            if (!OpenDatabase(sqlserverdal))
            {
                isLogin = false;
                return;
            }

            // The value is upper-cased before Contains, so "local" or "Local" also match.
            if (info.baglantiTuru.ToString().ToUpper().Contains("LOCAL"))
            {
                try { ConnectVelmevikApplication(barCom, info.sqlconstringbuilder.UserID, info.sqlconstringbuilder.Password, info.sqlconstringbuilder.InitialCatalog, info.sqlconstringbuilder.DataSource); 
                    // Any version other than 2.30 is only logged, and construction goes on.
                    if (GetMajorVersion(barCom) != 2 || GetMinorVersion(barCom) != 30)
                    {
                        WriteLogEntry("DataBase is not Exists.Please check and Change Your Config File.", EventLogEntryType.Information);
                    }
                    // An empty value in any of the four settings is logged as a missing server.
                    if (info.sqlconstringbuilder.UserID.Length == 0
                        || info.sqlconstringbuilder.Password.Length == 0
                        || info.sqlconstringbuilder.InitialCatalog.Length == 0
                        || info.sqlconstringbuilder.DataSource.Length == 0)
                    {
                        WriteLogEntry("SqlServer No Exists.Please Check Server Name And Change Your Config File", EventLogEntryType.Information);
                    }
                } catch (Exception ex) {
                    WriteLogEntry("error: " + ex.Message,  EventLogEntryType.Warning);
                }
            }
            isLogin = true;
        }

        /// <summary>
        /// Data is the JSON of irows encoded as UTF-8 bytes. If serialization throws, data stays
        /// null and nothing is written. Only the first device row matching the trimmed MAC address
        /// gets a notification. It is stored as type 5, marked unsent, with the current local time.
        /// </summary>
        private void forNotificition(List<Dictionary<string, object>> irows, string mobileMacaddrs)
        {
            int notificationType = 5;
            byte[] data = null;
            try
            {
                data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(irows));
            }
            catch
            {
            }

            if (data != null)
            {
                DataRowCollection devices = sqlserverdal.GetDataTable("SELECT ID FROM MobileDevices WHERE MacAddress = @MacAddress",
                    new SqlParameter[] { new SqlParameter("@MacAddress", mobileMacaddrs.Trim()) }).Rows;
                if (devices != null && devices.Count != 0)
                {
                    sqlserverdal.PutDataTable("INSERT INTO MobileNotifications (DeviceID, NotificationType, Data, IsSent, CreateDate) VALUES (@DeviceID, @Type, @Data, @IsSent, @Date)",
                        new SqlParameter[]
                        {
                            new SqlParameter("@DeviceID", (int)devices[0]["ID"]),
                            new SqlParameter("@Type", notificationType),
                            new SqlParameter("@Data", data),
                            new SqlParameter("@IsSent", false),
                            new SqlParameter("@Date", DateTime.Now)
                        });
                    data = null;
                }
            }
        }
    }
}
