/*
 * Wraps one shared SQL Server connection and the login state that the rest of the program reads.
 * Callers get the single instance from GetInstance, whose constructor loads connection details.
 * ConnectionEx can replace those details, and Open must succeed before Login runs. Login resolves
 * the firm and period numbers, checks the user and, on success, loads one DataTable per enumTables
 * value into a cached DataSet. The firm and period numbers that Login stores feed LogoTable, which
 * builds the physical table names used by SetDataShema and HistoryIns. Most query helpers catch
 * SqlException and report it as -1, null or an empty string, while the two stored-procedure
 * methods pass exceptions on.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Collections;

namespace AlbeVio
{

    /// <summary>
    /// The constructor is private, so every caller shares the instance held in objSqlServerDAL.
    /// Each member that takes no connection argument works on that instance's single SqlConnection.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class SqlServerDAL
    {
        #region Private Data

        private bool transaction = false;
        /// <summary>
        /// Holds the connection details, the firm and period chosen by Login, and the user id.
        /// GetDefinition hands out this same object.
        /// </summary>
        private Setting setting;
        /// <summary>
        /// The shared instance, created on the first GetInstance call.
        /// </summary>
        private static SqlServerDAL objSqlServerDAL;
        /// <summary>
        /// The one connection used by every helper that isn't given its own SqlConnection. It is
        /// created here unopened, and Open can reopen it after Dispose closes it.
        /// </summary>
        private SqlConnection objSqlConnection;
        /// <summary>
        /// Filled by SetDataShema and null until that call, so GetDataShema and selectDataTable
        /// depend on it having run.
        /// </summary>
        private DataSet objDataSet;
        #endregion


        #region Constructor And Destructor

        private SqlServerDAL()
        {
            // Setting must exist before DllGetConnString writes into it.
            setting = new Setting();
            objSqlConnection = new SqlConnection();
            DllGetConnString();
        }

        /// <summary>
        /// Takes the connection details from MyClass.GetDbInfo and reads a data-source path from
        /// the current user's registry. The connection string is assigned after the registry read,
        /// inside the same try. When the key is absent, OpenSubKey returns null and the read
        /// throws, so Path becomes empty and the connection string is left as it was; ConnectionEx
        /// can set it afterwards.
        /// </summary>
        private void DllGetConnString()
        {
            setting.Db = MyClass.GetDbInfo();
            try
            {
                setting.Path = ((string)Registry.CurrentUser.OpenSubKey("Software\\Logo Yazilim\\Logo Venus Software\\Common", true).GetValue("Data Source"));
                this.objSqlConnection.ConnectionString = setting.Db.ToString();
            }
            catch (Exception)
            {
                setting.Path = string.Empty;
            }
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Creates the shared instance lazily; later calls return the same object, so settings
        /// changed through one caller are seen by all.
        /// </summary>
        public static SqlServerDAL GetInstance()
        {
            if (objSqlServerDAL == null)
            {
                objSqlServerDAL = new SqlServerDAL();
            }
            return objSqlServerDAL;
        }

        /// <summary>
        /// Returns null rather than a closed connection, so callers can test the result before
        /// passing it to the transaction-aware overloads.
        /// </summary>
        public SqlConnection GetConnection()
        {
            return ((this.objSqlConnection.State == ConnectionState.Open) ? this.objSqlConnection : null);
        }

        public Setting GetDefinition
        {
            get
            {
                return this.setting;
            }
        }

        /// <summary>
        /// Builds the string from the current Db details, so it reflects any later ConnectionEx
        /// call.
        /// </summary>
        public string getConnString()
        {
            return this.setting.Db.ToString();
        }

        public DataSet GetDataShema()
        {
            return this.objDataSet;
        }

        /// <summary>
        /// The index is positional. Tables were added in Enum.GetValues order, which is ascending
        /// by underlying enum value.
        /// </summary>
        public DataTable selectDataTable(int index)
        {
            return this.objDataSet.Tables[index];
        }

        /// <summary>
        /// Needs an open connection and the FirmInfo set by Login, because LogoTable reads the firm
        /// and period numbers. For an enum value named STLINE, with firm 005, period 01 and
        /// database DB, it runs SELECT * FROM DB..LG_005_01_STLINE. A SqlException while loading is
        /// not caught here, and the method returns 1 when it completes.
        /// </summary>
        public int SetDataShema()
        {
            // Starts from a new DataSet each time, so a second call replaces the earlier tables
            // instead of adding to them.
            this.objDataSet = new DataSet();
            foreach (enumTables enumTable in Enum.GetValues(typeof(enumTables)))
            {
                String query = "SELECT * FROM " + this.setting.FirmInfo.DBNAME + ".." + this.LogoTable(enumTable.ToString(), false);
                DataTable dataTable = new DataTable(enumTable.ToString());
                dataTable.Load(new SqlCommand(query, this.objSqlConnection).ExecuteReader());
                // Drops this column from the cached copy; any failure during the removal is
                // ignored.
                try
                {
                    if (dataTable.Columns.IndexOf("ISUNDERAUTHORIZATION") > 0)
                    {
                        dataTable.Columns.Remove("ISUNDERAUTHORIZATION");
                    }
                }
                catch
                {
                }
                this.objDataSet.Tables.Add(dataTable);
            }
            return 1;
        }


        /// <summary>
        /// Resolves and stores the firm, period, dates and user, then loads the schema. It returns
        /// true only when both a firm number and a period number were set and the user check
        /// passed. An empty Username skips the lookup and counts as passing. The settings are
        /// stored even when false is returned.
        /// </summary>
        public bool Login(string Username, string Password, int Firmnum, int Firmdnmnum)
        {
            bool active = false;
            DataRow dataRow;
            TFirmInfo firmInfo = new TFirmInfo();
            firmInfo.Firmnr = string.Empty;
            // The firm row is read first, and its DBNAME becomes the database prefix for every
            // firm-table query.
            dataRow = GetDataTable("SELECT MAJVERSNR, MINVERSNR, DBNAME FROM L_CAPIFIRM WHERE NR = " + Firmnum.ToString()).Rows[0];
            if (dataRow != null)
            {
                // Pads to three digits, so firm 5 becomes 005, matching the names LogoTable
                // builds.
                firmInfo.Firmnr = Firmnum.ToString().PadLeft(3, '0');
                firmInfo.MAJVERSNR = (short)dataRow["MAJVERSNR"];
                firmInfo.MINVERSNR = (short)dataRow["MINVERSNR"];
                firmInfo.DBNAME = (string)dataRow["DBNAME"];
            }
            // The requested period is used only when L_CAPIPERIOD has it for this firm; otherwise
            // the firm's active period is taken. If neither exists, the period stays empty and
            // Login returns false. SQLSingleReturnStr gives empty both for no row and on
            // SqlException, so either case takes the fallback. A requested period 3 that exists
            // becomes 03.
            if (this.SQLSingleReturnStr("SELECT NR FROM L_CAPIPERIOD WHERE NR = " + Firmdnmnum.ToString() + " AND FIRMNR = " + Firmnum.ToString()) == string.Empty)
            {
                string period = this.SQLSingleReturnStr("SELECT NR FROM L_CAPIPERIOD WHERE ACTIVE = 1 AND FIRMNR = " + Firmnum.ToString());
                if (period == string.Empty)
                {
                    firmInfo.Firmdnmnr = string.Empty;
                }
                else
                {
                    firmInfo.Firmdnmnr = period.PadLeft(2, '0');
                }
            }
            else
            {
                firmInfo.Firmdnmnr = Firmdnmnum.ToString().PadLeft(2, '0');
            }

            // Any failure here, such as a missing row, sets both dates to the current time instead
            // of failing the login.
            try
            {
                DataRow dateRow = GetDataTable("SELECT STARTDATE, ENDDATE FROM L_CAPIUSERLINE WHERE FIRMLINE = '" + firmInfo.Firmdnmnr + "' AND FIRM = '" + firmInfo.Firmnr + "' AND INVENNO=-3 AND POSID = 0").Rows[0];
                firmInfo.BegDate = (DateTime)dateRow["STARTDATE"];
                firmInfo.EndDate = (DateTime)dateRow["ENDDATE"];
            }
            catch (Exception)
            {
                firmInfo.BegDate = DateTime.Now;
                firmInfo.EndDate = DateTime.Now;
            }

            if (Username != string.Empty)
            {
                // Quotes in the name are doubled so it stays inside the literal.
                // SQLSingleReturnInt gives 0 for no row and -1 on error, so only a positive
                // LOGICALREF marks the user active.
                this.setting.UserId = this.SQLSingleReturnInt("SELECT LOGICALREF FROM L_CAPIUSER WHERE NAME = '" + (Username ?? string.Empty).Replace("'", "''") + "'");
                if (this.setting.UserId > 0)
                {
                    active = true;
                }
            }
            else
            {
                active = true;
            }

            // Stored before the success check, so the LogoTable calls made by SetDataShema below
            // use the new firm and period.
            this.setting.FirmInfo = firmInfo;
            this.setting.UserName = Username;
            this.setting.UserPass = Password;
            if (firmInfo.Firmnr != string.Empty && firmInfo.Firmdnmnr != string.Empty && active)
            {
                this.SetDataShema();
                return true;
            }
            return false;
        }

        /// <summary>
        /// SQLInfo("CODE", "T", "ACTIVE = 1", "") gives SELECT CODE FROM T WHERE ACTIVE = 1; an
        /// empty Where or Order drops that clause.
        /// </summary>
        public string SQLInfo(string Field, string From, string Where, string Order)
        {
            string result = string.Format(
                "SELECT {0} FROM {1}{2}{3}",
                Field,
                From,
                (Where == string.Empty) ? string.Empty : " WHERE " + Where,
                (Order == string.Empty) ? string.Empty : " ORDER BY " + Order
            );
            return result;
        }

        /// <summary>
        /// Names in the list map to period-level tables named LG_firm_period_name, and all other
        /// names to firm-level tables named LV_firm_name. With firm 005 and period 01, STLINE gives
        /// LG_005_01_STLINE and an unlisted X gives LV_005_X. Matching is case-sensitive. Prefix
        /// appends the bare name as an alias, giving LG_005_01_STLINE STLINE.
        /// </summary>
        public string LogoTable(string TableName, bool Prefix)
        {
            string text;
            List<string> list = new List<string>(new string[]
            {
                "ACCACTDF",
                "BANACC",
                "BANORDF",
                "BANTRUSDF",
                "CASAC",
                "CLFICHE",
                "CLOG",
                "CRDACREF",
                "CSTRANS",
                "CSTRANSG",
                "CUSTOMER",
                "DEDUCD",
                "DEDUCT",
                "FCREQLNS",
                "FICHE",
                "FINT",
                "FISTOPRP",
                "GSTRANS",
                "INSTOPRP",
                "INTCLZ",
                "INVHIST",
                "INVOICE",
                "KONSINYEL",
                "ORFICHE",
                "ORFLINE2",
                "PROJECT",
                "PURACTDF",
                "REFLIST",
                "SALACTDF",
                "SHIFTD",
                "SHIFTT",
                "STFICHE",
                "STLINE",
                "STOCK"
            });
            text = string.Empty;
            if (list.IndexOf(TableName) != -1)
            {
                text = string.Format("LG_{0}_{1}_{2}", this.setting.FirmInfo.Firmnr, this.setting.FirmInfo.Firmdnmnr, TableName);
            }
            else
            {
                text = string.Format("LV_{0}_{1}", this.setting.FirmInfo.Firmnr, TableName);
            }
            if (Prefix)
            {
                text = text + ' ' + TableName;
            }
            return text;
        }

        /// <summary>
        /// Replaces the connection details and the connection string. SqlConnection rejects a new
        /// string while open, so the connection must be closed first and Open called afterwards.
        /// </summary>
        public void ConnectionEx(string Username, string Password, string Databasename, string Servername)
        {
            TConnInfo db = new TConnInfo();
            db.Name = Username;
            db.Password = Password;
            db.DatabaseName = Databasename;
            db.ServerName = Servername;
            this.setting.Db = db;
            this.objSqlConnection.ConnectionString = this.setting.Db.ToString();
        }

        /// <summary>
        /// Only a Closed connection is opened, and any exception from Open is swallowed, so the
        /// return value is the only sign of failure. A connection in another state, such as Broken,
        /// is not reopened and gives false.
        /// </summary>
        public bool Open()
        {
            try
            {
                if (this.objSqlConnection.State == System.Data.ConnectionState.Closed)
                {
                    this.objSqlConnection.Open();
                }
            }
            catch (Exception)
            {
            }
            return this.objSqlConnection.State == ConnectionState.Open;
        }

        public bool isConnection()
        {
            return this.objSqlConnection.State == ConnectionState.Open;
        }

        /// <summary>
        /// Closes the shared connection but keeps the object, so Open can reopen it later; errors
        /// while closing are ignored.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (this.objSqlConnection.State != System.Data.ConnectionState.Closed)
                {
                    this.objSqlConnection.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Requires an open connection. While this transaction is pending, SqlClient requires every
        /// command on the connection to carry it, so work must go through the overloads that take
        /// SqlConn and SqlTrans until it ends.
        /// </summary>
        public SqlTransaction BeginTransaction()
        {
            SqlTransaction sqltransaction = this.objSqlConnection.BeginTransaction();
            transaction = true;
            return sqltransaction;
        }

        /// <summary>
        /// Returns the characters of s in reverse order, letting Numarator walk from the last
        /// character as index 0.
        /// </summary>
        private string TersCevir(string s)
        {
            char[] charArray = s.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// Increments a digit-and-letter code from the right. A '9' wraps to '0' and a 'Z' wraps to
        /// 'A', each carrying to the next character; the first other character is raised to the
        /// next char code and ends the carry. For A19, the reversed text is 91A, the 9 becomes 0
        /// and the 1 becomes 2, and reversing back gives A20. AZ gives BA.
        /// </summary>
        public string Numarator(string no)
        {
            string result;
            char c = '\0';
            // Starts past the end and only moves inside the array when a character is incremented
            // without a carry.
            int index = no.Length;
            char[] array = this.TersCevir(no).ToCharArray();
            for (int i = 0; i < no.Length; i++)
            {
                if (array[i] == '9')
                {
                    array[i] = '0';
                }
                else if (array[i] >= '0' && array[i] < '9')
                {
                    c = (char)(array[i] + 1);
                    index = i;
                    break;
                }
                else if (array[i] == 'Z')
                {
                    array[i] = 'A';
                }
                else
                {
                    c = (char)(array[i] + 1);
                    index = i;
                    break;
                }
            }
            if (index < array.Length)
            {
                array[index] = c;
            }

            // When every position carries, the prefix follows the leftmost wrapped character. 9Z
            // becomes 0A, which gives 10A; 999 gives 1000 and ZZ gives AAA. An empty input returns
            // empty because index stays 0.
            result = this.TersCevir(new string(array));
            // Every position carried over, as in "999" or "ZZ", so the number grows by a leading
            // "1" or "A".
            if (index == array.Length && index > 0)
                result = (array[index - 1] == '0' ? "1" : "A") + result;

            return result;
        }

        /// <summary>
        /// Returns the scalar as an int. DBNull gives 0, and so does no row, because
        /// Convert.ToInt32 of null is 0; a SqlException gives -1. Other exceptions, such as a
        /// closed connection or a non-numeric value, reach the caller.
        /// </summary>
        public int SQLSingleReturnInt(string Query)
        {
            SqlCommand sqlCommand = new SqlCommand(Query, this.objSqlConnection);
            int result;
            try
            {
                object obj = sqlCommand.ExecuteScalar();
                if (obj == DBNull.Value)
                {
                    result = 0;
                }
                else
                {
                    if (Convert.ToInt32(obj) == 0)
                    {
                        result = 0;
                    }
                    else
                    {
                        result = Convert.ToInt32(obj);
                    }
                }
            }
            catch (SqlException)
            {
                result = -1;
            }
            finally
            {
                sqlCommand.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Returns null rather than an empty table when the query raises a SqlException, so callers
        /// must check before reading Rows. A query with no rows gives an empty table.
        /// </summary>
        public DataTable GetDataTable(string Query)
        {
            DataTable result;
            try
            {
                result = new DataTable();
                result.Load(new SqlCommand(Query, this.objSqlConnection).ExecuteReader());
            }
            catch (SqlException)
            {
                result = null;
            }
            return result;
        }

        /// <summary>
        /// Returns empty for DBNull, for no row (Convert.ToString of null is empty) and on
        /// SqlException, so an empty result can't tell these cases apart.
        /// </summary>
        public string SQLSingleReturnStr(string Query)
        {
            string result;
            try
            {
                object obj = new SqlCommand(Query, this.objSqlConnection).ExecuteScalar();
                if (obj != DBNull.Value)
                {
                    result = Convert.ToString(obj);
                }
                else
                {
                    result = string.Empty;
                }
            }
            catch (SqlException)
            {
                result = string.Empty;
            }
            return result;
        }

        /// <summary>
        /// Same contract as SQLSingleReturnInt, but with doubles: 0.0 for DBNull or no row, and
        /// -1.0 on SqlException.
        /// </summary>
        public double SQLSingleReturnDouble(string Query)
        {
            SqlCommand sqlCommand = new SqlCommand(Query, this.objSqlConnection);
            double result;
            try
            {
                object obj = sqlCommand.ExecuteScalar();
                if (obj == DBNull.Value)
                {
                    result = 0.0;
                }
                else
                {
                    if (Convert.ToDouble(obj) == 0.0)
                    {
                        result = 0.0;
                    }
                    else
                    {
                        result = Convert.ToDouble(obj);
                    }
                }
            }
            catch (SqlException)
            {
                result = -1.0;
            }
            finally
            {
                sqlCommand.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Runs a statement on the shared connection and returns 1 on success or -1 on
        /// SqlException, not the affected row count.
        /// </summary>
        public int PutDataTable(string Query)
        {
            SqlCommand sqlCommand = new SqlCommand(Query, this.objSqlConnection);
            int result;
            try
            {
                sqlCommand.ExecuteNonQuery();
                result = 1;
            }
            catch (SqlException)
            {
                result = -1;
            }
            finally
            {
                sqlCommand.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Runs on the caller's connection and transaction and returns ExecuteNonQuery's count, or
        /// -1 on SqlException.
        /// </summary>
        public int PutDataTable(string Query, SqlConnection SqlConn, SqlTransaction SqlTrans)
        {
            int result;
            try
            {
                result = new SqlCommand(Query, SqlConn, SqlTrans).ExecuteNonQuery();
            }
            catch (SqlException)
            {
                result = -1;
            }
            return result;
        }

        public int HistoryIns(string UserName, int TableId, int DataRef, int ModifiedBy, SqlConnection SqlConn, SqlTransaction SqlTrans)
        {
            int result;
            string database = this.setting.FirmInfo.DBNAME + "..";
            result = -1;
            string query = "INSERT INTO " + database + this.LogoTable("LG_HISTORY", false) + " (DOCIDEN, DATAREF, MODIFIEDBY, MODIFIEDATDATE, MODIFIEDATMINUTE, MODIFIEDATHOUR, MODIFIEDATSEC, COMPANYNAME) VALUES(@DOCIDEN, @DATAREF, @MODIFIEDBY, @MODIFIEDATDATE, @MODIFIEDATMINUTE, @MODIFIEDATHOUR, @MODIFIEDATSEC, @COMPANYNAME)";
            SqlCommand sqlCommand = new SqlCommand(query, SqlConn, SqlTrans);
            try
            {
                sqlCommand.Parameters.AddWithValue("@DOCIDEN", TableId);
                sqlCommand.Parameters.AddWithValue("@DATAREF", DataRef);
                sqlCommand.Parameters.AddWithValue("@MODIFIEDBY", ModifiedBy);
                sqlCommand.Parameters.AddWithValue("@MODIFIEDATDATE", DateTime.Now);
                sqlCommand.Parameters.AddWithValue("@MODIFIEDATHOUR", DateTime.Now.Hour);
                sqlCommand.Parameters.AddWithValue("@MODIFIEDATMINUTE", DateTime.Now.Minute);
                sqlCommand.Parameters.AddWithValue("@MODIFIEDATSEC", DateTime.Now.Second);
                sqlCommand.Parameters.AddWithValue("@COMPANYNAME", UserName);
                sqlCommand.Parameters.AddWithValue("@INFO", string.Empty);
                sqlCommand.ExecuteNonQuery();
                // Cleared because the second command text declares no parameters.
                sqlCommand.Parameters.Clear();
                sqlCommand.CommandText = "SELECT @@IDENTITY";
                result = Convert.ToInt32(sqlCommand.ExecuteScalar());
            }
            catch (SqlException)
            {
            }
            return result;
        }

        /// <summary>
        /// Attaches the given parameters to a new command on the shared connection; a null array
        /// adds none. Like the single-argument overload, it returns 1 or -1.
        /// </summary>
        public int PutDataTable(string Query, params SqlParameter[] myParamArray)
        {
            SqlCommand sqlCommand = new SqlCommand(Query, this.objSqlConnection);
            if (myParamArray != null)
            {
                foreach (SqlParameter parameter in myParamArray)
                {
                    sqlCommand.Parameters.Add(parameter);
                }
            }
            int result;
            try
            {
                sqlCommand.ExecuteScalar();
                result = 1;
            }
            catch (SqlException)
            {
                result = -1;
            }
            finally
            {
                sqlCommand.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Executes Command exactly as the caller configured it, with its own connection,
        /// transaction and parameters. It returns the affected row count, or -1 on SqlException.
        /// </summary>
        public int PutDataTable(string Query, SqlCommand Command)
        {
            int result;
            try
            {
                result = Command.ExecuteNonQuery();
            }
            catch (SqlException)
            {
                result = -1;
            }
            return result;
        }

        /// <summary>
        /// Calls NEW_NUMBERING with the database, document id, module, firm, warehouse, user id,
        /// and the current date (d.M.yyyy) and time (HH:mm:ss). It returns ficheno from the NUMBER
        /// column and the trimmed LASTFICHENO as lastficheno, or null when the call fails or yields
        /// no row.
        /// </summary>
        public Hashtable Get_MaxFicheNum(int appModule, int dociden, int whid)
        {
            Hashtable hashtable = null;
            DataTable dataTable = this.GetDataTable(string.Concat(new string[]
            {
                "EXEC NEW_NUMBERING '",
                this.setting.Db.DatabaseName,
                "', '",
                dociden.ToString(),
                "', '",
                appModule.ToString(),
                "', '",
                this.setting.FirmInfo.Firmnr,
                "', '",
                whid.ToString(),
                "', ",
                this.setting.UserId.ToString(),
                ", '",
                DateTime.Now.ToString("d.M.yyyy"),
                "', '",
                DateTime.Now.ToString("HH:mm:ss"),
                "'"
            }));
            if (dataTable != null && dataTable.Rows.Count != 0)
            {
                hashtable = new Hashtable();
                hashtable.Add("ficheno", (int)dataTable.Rows[0]["NUMBER"]);
                hashtable.Add("lastficheno", ((string)dataTable.Rows[0]["LASTFICHENO"]).Trim());
            }
            return hashtable;
        }

        /// <summary>
        /// Reads the last number, increments it with Numarator and writes it back through
        /// NEW_NUMBERING with three arguments, so last number A19 yields A20. The two module and
        /// document pairs tested below run inside the caller's transaction; all others run on the
        /// shared connection. Returns the new number, or empty when the read or the write reports
        /// failure.
        /// </summary>
        public string Set_MaxFicheNum(int appModule, int dociden, int whid, SqlConnection SqlConn, SqlTransaction SqlTrans)
        {
            string result = string.Empty;
            Hashtable hashtable = this.Get_MaxFicheNum(appModule, dociden, whid);
            if (hashtable != null)
            {
                string nextNumber = this.Numarator((string)hashtable["lastficheno"]);
                string query = string.Concat(new string[]
                {
                    "EXEC NEW_NUMBERING '",
                    this.setting.Db.DatabaseName,
                    "', '",
                    nextNumber,
                    "', '",
                    ((int)hashtable["ficheno"]).ToString(),
                    "'"
                });
                int affected = -1;
                if ((appModule == 35 && dociden == 1) || (appModule == 44 && dociden == 2))
                {
                    affected = this.PutDataTable(query, SqlConn, SqlTrans);
                }
                else
                {
                    affected = this.PutDataTable(query);
                }
                if (affected != -1)
                {
                    result = nextNumber;
                }
                else
                {
                    result = string.Empty;
                }
            }
            return result;
        }

        public int Recording(IList<IField> Record, string longTablename, SqlConnection db, SqlTransaction transaction, out string ErrMsg)
        {
            ErrMsg = string.Empty;
            string columns = string.Empty;
            string parameterNames = string.Empty;
            SqlCommand sqlCommand = new SqlCommand();
            sqlCommand.Connection = db;
            sqlCommand.Transaction = transaction;
            int result;
            try
            {
                for (int i = 1; i < Record.Count; i++)
                {
                    if (i == 1)
                    {
                        columns = Record[i].Name;
                        parameterNames = "@" + Record[i].Name;
                    }
                    else
                    {
                        columns += "," + Record[i].Name;
                        parameterNames += ",@" + Record[i].Name;
                    }

                    // DBNull is replaced according to type: strings become empty, dates stay
                    // DBNull and every other type becomes 0, so only date columns receive NULL.
                    object value;
                    if (Record[i].Type == typeof(String))
                    {
                        if (Record[i].Value == DBNull.Value)
                        {
                            value = string.Empty;
                        }
                        else
                        {
                            value = String.Format("{0}", Record[i].Value);
                        }
                    }
                    else if (Record[i].Type == typeof(DateTime))
                    {
                        if (Record[i].Value == DBNull.Value)
                        {
                            value = DBNull.Value;
                        }
                        else
                        {
                            value = Record[i].Value;
                        }
                    }
                    else
                    {
                        if (Record[i].Value == DBNull.Value)
                        {
                            value = 0;
                        }
                        else
                        {
                            value = Record[i].Value;
                        }
                    }

                    sqlCommand.Parameters.Add(new SqlParameter()
                    {
                        ParameterName = "@" + Record[i].Name,
                        Value = value
                    });
                }

                // With one field or fewer, the column list is empty, SQL Server rejects the
                // statement, and the method returns -1.
                string database = setting.FirmInfo.DBNAME + "..";

                sqlCommand.CommandText = "INSERT INTO " + database + longTablename + " (" + columns + ") OUTPUT Inserted.LOGICALREF VALUES (" + parameterNames + ")";
                result = Convert.ToInt32(sqlCommand.ExecuteScalar());
            }
            catch (SqlException ex)
            {
                ErrMsg = "\r\nDataBase Name : " + longTablename + "\r\n" + ex.Message;
                result = -1;
            }
            finally
            {
                GC.Collect();
            }
            return result;
        }

        public DataSet ExecuteProcedureReader(string StoredProcName, Hashtable parameterList)
        {
            DataSet dataset = new DataSet();
            SqlDataAdapter sqlAdapter = null;

            int j = 0;
            try
            {
                SqlCommand sqlCommand = new SqlCommand(StoredProcName, objSqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                if (parameterList != null)
                {
                    foreach (String key in parameterList.Keys)
                    {
                        sqlCommand.Parameters.AddWithValue(key, parameterList[key]);

                        if (key.StartsWith("@RETURN_VALUE"))
                        {
                            sqlCommand.Parameters[j].Direction = System.Data.ParameterDirection.Output;
                        }
                        else
                        {
                            sqlCommand.Parameters[j].Direction = System.Data.ParameterDirection.Input;
                        }
                        j++;
                    }
                }

                sqlAdapter = new SqlDataAdapter(sqlCommand);
                sqlAdapter.Fill(dataset);
            }
            catch (Exception oErr)
            {
                throw oErr;
            }
            return dataset;
        }

        /// <summary>
        /// Uses the same parameter handling as ExecuteProcedureReader and returns ExecuteNonQuery's
        /// affected row count; exceptions reach the caller.
        /// </summary>
        public int ExecuteNonQueryProcedure(string StoredProcName, Hashtable parameterList)
        {
            int result = 0;
            int j = 0;
            try
            {
                SqlCommand sqlCommand = new SqlCommand(StoredProcName, objSqlConnection);
                sqlCommand.CommandType = CommandType.StoredProcedure;

                if (parameterList != null)
                {
                    foreach (String key in parameterList.Keys)
                    {
                        sqlCommand.Parameters.AddWithValue(key, parameterList[key]);

                        if (key.StartsWith("@RETURN_VALUE"))
                        {
                            sqlCommand.Parameters[j].Direction = System.Data.ParameterDirection.Output;
                        }
                        else
                        {
                            sqlCommand.Parameters[j].Direction = System.Data.ParameterDirection.Input;
                        }
                        j++;

                    }
                }
                result = sqlCommand.ExecuteNonQuery();
            }
            catch (Exception oErr)
            {
                throw oErr;
            }
            return result;
        }
        #endregion Public Methods
    }
}
