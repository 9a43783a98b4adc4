/*
 * Wraps one SqlConnection for running SQL text and turns SqlClient errors into return codes. The
 * shared instance from GetInstance starts with no connection string. Connection stores the login
 * in its Setting and sets the string, then Open connects, and the query and PutDataTable calls run
 * on that connection. Overloads that take a connection and SqlTransaction run inside a transaction
 * the caller began with BeginTransaction, and Dispose closes the connection.
 */
namespace IxraVik
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Diagnostics;

	public class SqlServerDAL
	{
		private bool transaction;
		private Setting setting;
		/// <summary>
		/// Created lazily by GetInstance and reset by Dispose; after that, the next GetInstance
		/// gives a fresh object whose Connection must be called again.
		/// </summary>
		private static SqlServerDAL objSqlServerDAL;
		private SqlConnection objSqlConnection;
		private DataSet objDataSet;

		[DebuggerHidden]
		private SqlServerDAL()
		{
			setting = new Setting();
			this.objSqlConnection = new SqlConnection();
		}

		/// <summary>
		/// The string goes only to the connection; setting.Db stays default, so getConnString does
		/// not return connString.
		/// </summary>
		[DebuggerHidden]
		public SqlServerDAL(string connString)
		{
			this.objSqlConnection = new SqlConnection(connString);
			setting = new Setting();
		}

		[DebuggerHidden]
		public static SqlServerDAL GetInstance()
		{
			if (objSqlServerDAL == null)
			{
				objSqlServerDAL = new SqlServerDAL();
			}
			return objSqlServerDAL;
		}

		/// <summary>
		/// Yields null for any state but Open, so callers must check the result before passing it
		/// to the transaction overloads.
		/// </summary>
		[DebuggerHidden]
		public SqlConnection GetConnection()
		{
			if (this.objSqlConnection.State == ConnectionState.Open)
			{
				return this.objSqlConnection;
			}
			return null;
		}

		public Setting GetDefinition
		{
			[DebuggerHidden]
			get
			{
				return this.setting;
			}
		}

		[DebuggerHidden]
		public string getConnString()
		{
			return this.setting.Db.ToString();
		}

		[DebuggerHidden]
		public DataSet GetDataShema()
		{
			return this.objDataSet;
		}

		[DebuggerHidden]
		public void Connection(string Username, string Password, string Databasename, string Servername)
		{
			TConnInfo Conn = default(TConnInfo);
			Conn.Name = Username;
			Conn.Password = Password;
			Conn.DatabaseName = Databasename;
			Conn.ServerName = Servername;
			this.setting.Db = Conn;
			this.objSqlConnection.ConnectionString = this.setting.Db.ToString();
		}

		/// <summary>
		/// Opens only from Closed; any exception while opening is swallowed, and the result is just
		/// whether the connection ended up Open.
		/// </summary>
		[DebuggerHidden]
		public bool Open()
		{
			try
			{
				if (this.objSqlConnection.State == ConnectionState.Closed)
				{
					this.objSqlConnection.Open();
				}
			}
			catch (Exception)
			{
			}
			return this.objSqlConnection.State == ConnectionState.Open;
		}

		[DebuggerHidden]
		public bool isConnection()
		{
			return this.objSqlConnection.State == ConnectionState.Open;
		}

		[DebuggerHidden]
		public void Dispose()
		{
			try
			{
				if (this.objSqlConnection.State != ConnectionState.Closed)
				{
					this.objSqlConnection.Close();
				}
				// Clears the shared instance only when this is it; an object built with the public
				// constructor leaves it in place.
				if (objSqlServerDAL == this)
					objSqlServerDAL = null;
			}
			catch (Exception)
			{
			}
		}

		[DebuggerHidden]
		public SqlTransaction BeginTransaction()
		{
            // The caller keeps the SqlTransaction: it commits or rolls it back, and hands it to the
            // overloads that take one, since SqlClient rejects other commands on a connection that
            // has a pending transaction.
            SqlTransaction sqltransaction = this.objSqlConnection.BeginTransaction();
            this.transaction = true;
            return sqltransaction;
		}

		/// <summary>
		/// Only SqlException becomes null; other exceptions, such as running on a connection that
		/// is not open, reach the caller.
		/// </summary>
		[DebuggerHidden]
		public DataTable GetDataTable(string Query)
		{
			DataTable Table = new DataTable();
			try
			{
                Table.Load( new SqlCommand(Query, this.objSqlConnection).ExecuteReader() );
			}
			catch (SqlException)
			{
				return null;
			}
			return Table;
		}

		/// <summary>
		/// Runs the query only for its error: rows are dropped, and the result is the SqlException
		/// message, or an empty string on success.
		/// </summary>
		[DebuggerHidden]
		public string GetDataTable_(string Query)
		{
			DataTable Table = new DataTable();
			try
			{
				Table.Load(new SqlCommand(Query, this.objSqlConnection).ExecuteReader());
			}
			catch (SqlException ex)
			{
				return ex.Message;
			}
			return "";
		}

		[DebuggerHidden]
		public DataTable GetDataTable(string Query, SqlConnection SqlConn, SqlTransaction SqlTrans)
		{
			DataTable Table = new DataTable();
			try
			{
				Table.Load(new SqlCommand(Query, SqlConn, SqlTrans).ExecuteReader());
			}
			catch (SqlException)
			{
				return null;
			}
			return Table;
		}

		/// <summary>
		/// Each SqlParameter joins this command's collection; SqlClient refuses a parameter already
		/// held by another command, so callers pass new parameter objects on each call.
		/// </summary>
		[DebuggerHidden]
		public DataTable GetDataTable(string Query, params SqlParameter[] myParamArray)
		{
			DataTable Table = new DataTable();
			SqlCommand SqlCom = new SqlCommand(Query, this.objSqlConnection);
			if (myParamArray != null)
			{
				foreach (SqlParameter param in myParamArray)
				{
					SqlCom.Parameters.Add(param);
				}
			}
			try
			{
				Table.Load(SqlCom.ExecuteReader());
			}
			catch (SqlException)
			{
				return null;
			}
			return Table;
		}

		/// <summary>
		/// Returns 1 on success whatever the number of rows affected, and -1 on SqlException.
		/// </summary>
		[DebuggerHidden]
		public int PutDataTable(string Query)
		{
			SqlCommand SqlCom = new SqlCommand(Query, this.objSqlConnection);
			try
			{
				SqlCom.ExecuteNonQuery();
				return 1;
			}
			catch (SqlException)
			{
				return -1;
			}
			finally
			{
				SqlCom.Dispose();
			}
		}

		/// <summary>
		/// Returns the ExecuteNonQuery row count, which SqlClient also reports as -1 for statements
		/// other than INSERT, UPDATE and DELETE, so -1 does not always mean failure here.
		/// </summary>
		[DebuggerHidden]
		public int PutDataTable(string Query, SqlConnection SqlConn, SqlTransaction SqlTrans)
		{
			try
			{
				return new SqlCommand(Query, SqlConn, SqlTrans).ExecuteNonQuery();
			}
			catch (SqlException)
			{
				return -1;
			}
		}

		[DebuggerHidden]
		public int PutDataTable(string Query, params SqlParameter[] myParamArray)
		{
			SqlCommand SqlCom = new SqlCommand(Query, this.objSqlConnection);
			int result;
			if (myParamArray != null)
			{
				foreach (SqlParameter param in myParamArray)
				{
					SqlCom.Parameters.Add(param);
				}
			}
			try
			{
				// The scalar result is discarded; the call reports only 1 for success or -1 on
				// SqlException.
				SqlCom.ExecuteScalar();
				result = 1;
			}
			catch (SqlException)
			{
				result = -1;
			}
			finally
			{
				SqlCom.Dispose();
			}
			return result;
		}

		/// <summary>
		/// The caller supplies Command with its own connection, parameters and any transaction; the
		/// result is the ExecuteNonQuery count.
		/// </summary>
		[DebuggerHidden]
		public int PutDataTable(string Query, SqlCommand Command)
		{
			try
			{
				return Command.ExecuteNonQuery();
			}
			catch (SqlException)
			{
				return -1;
			}
		}
	}
}
