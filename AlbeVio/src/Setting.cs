using System;

namespace AlbeVio
{
    /// <summary>
    /// Login, firm and connection details used by SqlServerDAL.
    /// </summary>
    public class Setting
    {
        public string UserName { get; set; }
        public string UserPass { get; set; }
        public int UserId { get; set; }
        public string Path { get; set; }
        public TFirmInfo FirmInfo { get; set; }
        public TConnInfo Db { get; set; }
    }

    /// <summary>
    /// The logged-in firm: zero-padded firm and period numbers, its version and database.
    /// </summary>
    public class TFirmInfo
    {
        public string Firmnr { get; set; }
        public string Firmdnmnr { get; set; }
        public short MAJVERSNR { get; set; }
        public short MINVERSNR { get; set; }
        public string DBNAME { get; set; }
        public DateTime BegDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public struct TConnInfo
    {
        public string Name;
        public string Password;
        public string ServerName;
        public string DatabaseName;

        public override string ToString()
        {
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

    public static class MyClass
    {
        /// <summary>
        /// The connection the library starts with: empty until ConnectionEx sets the real one.
        /// </summary>
        public static TConnInfo GetDbInfo()
        {
            return new TConnInfo();
        }
    }
}
