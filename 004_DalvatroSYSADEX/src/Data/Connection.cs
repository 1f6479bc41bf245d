#region Using
using System;
using System.Linq;
using System.Management;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Dalvatro.SYSADEX.Common;
using Dalvatro.SYSADEX.Common.Properties;
#endregion

namespace Dalvatro.SYSADEX.Data
{
	/// <summary>
	/// Summary description for Connection.
	/// </summary>
	public class Connection : IDbConnection
	{
		/// <summary>
		/// Event fired when the connection has change its connection state.
		/// </summary>
		public event EventHandler StateChange;

		#region Public Constructors

		/// <summary>
		/// Replica Connection Constructor. This is used to create a replica of an existing connection
		/// </summary>
		/// <param name="aoConnection">An existing connection</param>
		public Connection(IDbConnection aoConnection) : this(aoConnection is Connection ? ((Connection)aoConnection).DbConnection.GetType() : aoConnection.GetType())
		{
			// This runs after the chained constructor has picked the DBMS, so the string is parsed
			// with that DBMS's separator. Only the string is copied, not the open state or the
			// transaction.
			ConnectionString = aoConnection.ConnectionString;
		}

		/// <summary>
        /// Connection Constructor
		/// </summary>
		/// <param name="aoConnectionType">Type of the underlying connection</param>
		public Connection(Type aoConnectionType)
		{
			// The connection type must already be registered, or the constructor throws before any
			// connection object is created.
			ioDBMS = GetDBMSInfo(aoConnectionType);
			if (ioDBMS == null)
				throw new ConnectionException(Messages.DBMSInfoIsMissing);
			// Requires a public parameterless constructor on the connection type.
			ioConnection = (IDbConnection)Activator.CreateInstance(aoConnectionType);
		}

		private Dalvatro.SYSADEX.Common.PropertyList ioProperties = new Dalvatro.SYSADEX.Common.PropertyList();

		/// <summary>
		/// Connection Constructor
		/// </summary>
		/// <param name="asDBMSName">Name of the DBMS</param>
		public Connection(string asDBMSName) : this(GetDBMSInfo(asDBMSName))
		{
		}

		/// <summary>
		/// Connection Constructor
		/// </summary>
		/// <param name="aoDBMS">DBMS Information object</param>
		public Connection(DBMSInfo aoDBMS)
		{
			// A null DBMSInfo, for example from an unregistered name passed to the string
			// constructor, throws here.
			ioDBMS = aoDBMS;
			if (ioDBMS == null)
				throw new ConnectionException(Messages.DBMSInfoIsMissing);
			ioConnection = aoDBMS.CreateConnection();
		}

		/// <summary>
		/// Runs once, before any instance or static member is used, and registers the three
		/// built-in DBMS entries under the names "ODBC", "OleDb" and "SQL Server". Later
		/// RegisterDBMS calls with one of these names throw, because Hashtable.Add rejects
		/// duplicate keys.
		/// </summary>
		static Connection()
		{
			#region ODBC Settings
			// RegisterDBMS creates the table lazily, so the first registration below builds it.
			soDBMSList = null;

			//--- Important settings for ODBC configuration string

			//Set the list of valid keywords for configuration string
			// this list of important keywords are used to parse the correct
			// format of the Configuration String
			ArrayList loKeywords = new ArrayList();
			loKeywords.Add("Pwd");
			loKeywords.Add("Uid");
			loKeywords.Add("DSN");
			loKeywords.Add("Driver");
			loKeywords.Add("Server");
			loKeywords.Add("Connection");
			// ODBC and OleDb both use "?" as the parameter marker. SQL Server (below) uses "@".
			DBMSInfo loDBMS = new DBMSInfo("ODBC", typeof(System.Data.Odbc.OdbcConnection), typeof(System.Data.Odbc.OdbcParameter), typeof(System.Data.Odbc.OdbcDataAdapter), false, "?", loKeywords);
			loDBMS.HibernateProperties.Add("hibernate.dialect", "NHibernate.Dialect.GenericDialect");
			loDBMS.HibernateProperties.Add("hibernate.connection.driver_class", "NHibernate.Driver.OdbcDriver");
			RegisterDBMS(loDBMS);
			#endregion

			#region OleDb Settings
			loKeywords = new ArrayList();
			loKeywords.Add("Password");
			loKeywords.Add("User Id");
			loKeywords.Add("Provider");
			loKeywords.Add("Data Source");
			loKeywords.Add("Connection");
			loKeywords.Add("Initial Catalog");
			loKeywords.Add("Database");
			loDBMS = new DBMSInfo("OleDb", typeof(System.Data.OleDb.OleDbConnection), typeof(System.Data.OleDb.OleDbParameter), typeof(System.Data.OleDb.OleDbDataAdapter), false, "?", loKeywords);
			loDBMS.HibernateProperties.Add("hibernate.dialect", "NHibernate.Dialect.GenericDialect");
			loDBMS.HibernateProperties.Add("hibernate.connection.driver_class", "NHibernate.Driver.OleDbDriver");
			RegisterDBMS(loDBMS);
			#endregion

			#region SqlServer Settings
			loKeywords = new ArrayList();
			loKeywords.Add("Password");
			loKeywords.Add("User Id");
			loKeywords.Add("Database");
			loKeywords.Add("Network Library");
			loKeywords.Add("Data Source");
			loKeywords.Add("Initial Catalog");
			loKeywords.Add("Application Name");
			loKeywords.Add("Connection Timeout=15");
			loKeywords.Add("Current Language");
			loKeywords.Add("Trusted_Connection=no");
			loKeywords.Add("Encrypt=false");
			loKeywords.Add("Integrated Security=false");
			loKeywords.Add("Persist Security Info=false");
			loKeywords.Add("Max Pool Size");
			loDBMS = new DBMSInfo("SQL Server", typeof(System.Data.SqlClient.SqlConnection), typeof(System.Data.SqlClient.SqlParameter), typeof(System.Data.SqlClient.SqlDataAdapter), true, "@", loKeywords);
			loDBMS.HibernateProperties.Add("hibernate.dialect", "NHibernate.Dialect.MsSql2000Dialect");
			loDBMS.HibernateProperties.Add("hibernate.connection.driver_class", "NHibernate.Driver.SqlClientDriver");
			RegisterDBMS(loDBMS);
			#endregion
		}

		#endregion

		#region DBMS Methods

		/// <summary>
		/// Gets the DBMS information object with the given DBMS name
		/// </summary>
		/// <param name="asName">Name of the DBMS</param>
		/// <returns>Null if no registered DBMS is found; DBMS information object if found</returns>
		public static DBMSInfo GetDBMSInfo(string asName)
		{
			//if asName is in the soDBMSList
			//	return it as (DBMSInfo)
			if (soDBMSList.ContainsKey(asName))
				return (DBMSInfo)soDBMSList[asName];
			//else
			//	return null
			else
				return null;

		}

		/// <summary>
		/// Gets the DBMS information object with the given ConnectionType
		/// </summary>
		/// <param name="aoConnectionType">Underlying Connection type of the DBMS</param>
		/// <returns>Null if no registered DBMS is found; DBMS information object if found</returns>
		public static DBMSInfo GetDBMSInfo(Type aoConnectionType)
		{
			// Matches by exact Type. A subclass of a registered connection type is not found and
			// yields null.
			foreach (DictionaryEntry loNode in soDBMSList)
				if (((DBMSInfo)loNode.Value).ConnectionType.Equals(aoConnectionType))
					return (DBMSInfo)loNode.Value;
			return null;
		}

		/// <summary>
		/// Gets the list of DBMS
		/// </summary>
		/// <param name="aoList">List to be filled with available DBMS</param>
		public static void GetDBMSList(IList aoList)
		{
			foreach (DBMSInfo loNode in soDBMSList.Values)
				aoList.Add(loNode);
		}

		/// <summary>
		/// Registers a DBMS Information object and adds it to the list
		/// </summary>
		/// <param name="aoInfo">DBMS to be registerd</param>
		public static void RegisterDBMS(DBMSInfo aoInfo)
		{
			// Lazy creation lets this work even when it is reached during the static constructor.
			if (soDBMSList == null)
				soDBMSList = new Hashtable();
			// Hashtable.Add throws ArgumentException on a duplicate name, so a DBMS can be
			// registered only once per process.
			soDBMSList.Add(aoInfo.Name, aoInfo);
		}
		#endregion

		/// <summary>
		/// Gets the transaction object
		/// </summary>
		public virtual object Transaction
		{
			get { return DbTransaction; }
		}

		#region Properties

		/// <summary>
		/// Gets or sets the value of the specified key in the ConnectionString
		/// </summary>
		/// <param name="asKey">the key name in the ConnectionString</param>
		/// <returns></returns>
		public object this[string asKey]
		{
			get { return ioProperties[asKey]; }
			set { ioProperties[asKey] = value; }
		}

		/// <summary>
		/// Gets the properties in the ConnectionString
		/// </summary>
		public Dalvatro.SYSADEX.Common.PropertyList Properties
		{
			get { return ioProperties; }
		}

		///<summary>Gets the current state of the connection.</summary>
		public virtual ConnectionState State
		{
			get { return ioConnection.State; }
		}

		/// <summary>
		/// Gets if the connection is within a transaction
		/// </summary>
		public virtual bool IsInTransaction
		{
			get
			{
				return DbTransaction != null;
			}
		}

		/// <summary>
		/// Nesting depth of Open calls. Only the 0 -&gt; 1 transition opens the physical
		/// connection, and only the return to 0 closes it.
		/// </summary>
		private int iiConnected = 0;

		/// <summary>
		/// Gets or sets the DBMS to be used.  Only works when connection is not open
		/// </summary>
		public DBMSInfo DBMS
		{
			get
			{
				return ioDBMS;
			}
			set
			{
				// Throws rather than closes when active. The DBMS can only be swapped on a closed
				// connection. The Properties list is kept and is reused with the new DBMS's
				// separator.
				ForceClosed();
				ioDBMS = value;
				ioConnection = ioDBMS.CreateConnection();
			}
		}

		/// <summary>
		/// Underlying connection object
		/// </summary>
		public IDbConnection DbConnection
		{
			get
			{
				return ioConnection;
			}
		}

		/// <summary>
		/// Gets if this connection is active
		/// </summary>
		public virtual bool IsActive
		{
			get
			{
				// Also false after Dispose has nulled ioConnection.
				return ioConnection != null && State != ConnectionState.Closed;
			}
		}
		#endregion

		/// <summary>
		/// Override the ToString method. It returns DBMS > IsActive > ConnectionString
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			return string.Format("{0};{1};{2}", ioDBMS, IsActive, ConnectionString);
		}
		#region Connection Methods

		/// <summary>
		/// Opens the connection and starts the hierarchial connecting
		/// </summary>
		public virtual void Open()
		{
			// Nested Open calls only increment the counter. Each Open must be paired with one
			// Close, or the physical connection stays open.
			if (iiConnected == 0)
			{
				Logger.Log(this).DebugFormat("Connection opened");
				// The connection string is rebuilt from ioProperties at every physical open. Edits
				// made through the indexer or Properties while closed take effect on the next
				// first Open.
				ioConnection.ConnectionString = ioProperties.ToString(ioDBMS.Separator);
				ioConnection.Open();

				// If OnOpen fails, the physical connection is closed again and the counter is not
				// incremented, so the next Open retries the full open.
				try
				{
					OnOpen();
				}
				catch (Exception x)
				{
					ioConnection.Close();
					throw x;
				}

				// StateChange fires only on the physical open, not on nested opens.
				OnStateChange();
			}
			iiConnected++;
		}

		/// <summary>
		/// Closes the connection
		/// </summary>
		public virtual void Close()
		{
			// A Close with the counter already at 0 still runs the closing path: OnClose, the
			// underlying Close and StateChange.
			if (iiConnected > 0)
				iiConnected--;

			if (iiConnected == 0)
			{
				// OnClose runs before the underlying close, so overrides can still use the open
				// connection.
				OnClose();
				ioConnection.Close();
				Logger.Log(this).Debug("Connection closed.");
				OnStateChange();
			}
		}


		/// <summary>
		/// Forces the connection to close regardless of the hierarchial level
		/// </summary>
		public void ForceClose()
		{
			// Drops all nesting levels at once. Outer callers' later Close calls then fall through
			// to the zero-count path.
			iiConnected = 0;
			Close();
		}

		/// <summary>
		/// Returns true when the connection is connected via Remote services
		/// </summary>
		public virtual bool IsRemoteConnected
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Tells how to connect via Remote services
		/// </summary>
		public virtual void RemoteConnect()
		{
		}
		/// <summary>
		/// Tells how to disconnect via Remote services
		/// </summary>
		public virtual void RemoteDisconnect()
		{

		}
		#endregion

		#region Transaction Methods

		/// <summary>
		/// Begins a transaction
		/// </summary>
		/// <returns>true if a transaction is successfully started</returns>
		public bool BeginTransaction()
		{
			return BeginTransaction(IsolationLevel.Unspecified);
		}

		/// <summary>
		/// Begins a transaction
		/// </summary>
		/// <param name="aeLevel">Isolation level of the transaction</param>
		/// <returns>true if a transaction is successfully started</returns>
		public virtual bool BeginTransaction(IsolationLevel aeLevel)
		{
			//if level is unspecified:
			//	ioConnection.BeginTransaction()
			if (aeLevel == IsolationLevel.Unspecified)
				this.DbTransaction = ioConnection.BeginTransaction();
			//else
			//	ioConnection.BeginTransaction(level)
			else
				this.DbTransaction = ioConnection.BeginTransaction(aeLevel);
			// True only when the provider returned a transaction object. A provider error throws
			// instead of returning false.
			return DbTransaction != null;
		}

		/// <summary>
		/// Commits the transaction
		/// </summary>
		public virtual void Commit()
		{
			//Ensure that a transaction has been started
			ForceTrans();

			//commit the transaction
			DbTransaction.Commit();
			// Cleared only after a successful Commit. If Commit throws, IsInTransaction stays true
			// and Rollback can still be called.
			DbTransaction = null;
		}

		/// <summary>
		/// Rolls back the transaction
		/// </summary>
		public virtual void Rollback()
		{
			//Ensure that a transaction has been started
			ForceTrans();

			//Rollback the transaction
			DbTransaction.Rollback();
			DbTransaction = null;
		}
		#endregion

		#region Executions

		/// <summary>
		/// Creates an array of parameters
		/// </summary>
		/// <param name="aoParams">List of parameters in the form of Name-Value pair.
		/// Thus the list should be even in number</param>
		/// <returns>The array of parameters</returns>
		public IDataParameter[] CreateParameters(params object[] aoParams)
		{
			//if params is not an even list, error
			if (aoParams.Length % 2 != 0)
				throw new ConnectionException(Messages.EvenNumberOfParamsExpected);

			//for each pair in the param
				//create a parameter and place it in the proper
				//index in the array

			IDataParameter[] loParams = new IDataParameter[aoParams.Length / 2];
			int liIndex = 0;
			for (int i = 0; i < loParams.Length; i++)
			{
				// Null values become DBNull.Value. For example ("@id", 5, "@name", null) gives two
				// parameters: @id = 5 and @name = DBNull.
				loParams[i] = ioDBMS.CreateParameter(aoParams[liIndex].ToString(), aoParams[liIndex + 1] ?? DBNull.Value);
				// liIndex walks the flat array two at a time, while i indexes the result: i = 1
				// reads elements 2 and 3.
				liIndex += 2;
			}
			return loParams;
		}
		/// <summary>
		/// Creates a parameter
		/// </summary>
		/// <param name="asName">Name of the parameter</param>
		/// <param name="aoValue">Value of the parameter</param>
		/// <returns></returns>
		public IDataParameter CreateParameter(string asName, object aoValue)
		{
			return ioDBMS.CreateParameter(asName, aoValue);
		}

		/// <summary>
		/// Creates a database adapter for filling DataSet data object
		/// </summary>
		/// <returns></returns>
		public IDbDataAdapter CreateAdapter()
		{
			return ioDBMS.CreateAdapter();
		}

		/// <summary>
		/// Loads a dataset given a SQL, and a set of parameters
		/// </summary>
		/// <param name="asSql">SQL query that returns the result set</param>
		/// <param name="aoParams">Optional parameters</param>
		/// <returns>DataSet containing the result set</returns>
		public DataSet LoadDataSet(string asSql,params IDataParameter[] aoParams)
		{
			DataSet loSet = new DataSet();

			//create a new DataSet
			//new adapter from adapter
			//new ExecCommand from Connection.CreateCommand

			IDbDataAdapter loAdapter = CreateAdapter();
			using (IDbCommand loCmd = ioConnection.CreateCommand())
			{

				//proper conversion for the query
				//properly convert the sql to specific DBMS
				loCmd.CommandText = ioDBMS.ConvertSqlParameters(asSql, ref aoParams);

				//Command Type is Text
				loCmd.CommandType = CommandType.Text;

				//If there is an active transaction, set it
				if (IsInTransaction)
					loCmd.Transaction = DbTransaction;

				//if the params is not null:
				//	foreach parameter in params:
				//		add it to loCmd.Parameters list
				if (aoParams != null)
				{
					foreach (IDataParameter loParam in aoParams)
						loCmd.Parameters.Add(loParam);
				}
				//Apply them to the adapter

				loAdapter.SelectCommand = loCmd;
				loAdapter.Fill(loSet);
				// Cleared after Fill so the parameter objects are detached from this command and
				// can be added to another one. ADO.NET providers such as SqlClient reject a
				// parameter that already belongs to another command's collection.
				loCmd.Parameters.Clear();
			}

			return loSet;
		}

		/// <summary>
		/// Execute a non-query on the specific DBMS
		/// </summary>
		/// <param name="asSql">SQL command to be executed</param>
		/// <returns>Number of records affected by the query</returns>
		public int ExecSql(string asSql)
		{
			return ExecSql(asSql, CommandType.Text, null);
		}

		/// <summary>
		/// Execute a non-query on the specific DBMS
		/// </summary>
		/// <param name="asSql">SQL command to be executed</param>
		/// <param name="aoParams">Optional parameters</param>
		/// <returns>Number of records affected by the query</returns>
		public int ExecSql(string asSql, params IDataParameter[] aoParams)
		{
			return ExecSql(asSql, CommandType.Text, aoParams);
		}

		/// <summary>
		/// Execute a non-query on the specific DBMS
		/// </summary>
		/// <param name="asSql">SQL command to be executed</param>
		/// <param name="aeType">Type of command</param>
		/// <returns>Number of records affected by the query</returns>
		public int ExecSql(string asSql, CommandType aeType)
		{
			return ExecSql(asSql, aeType, null);
		}

		/// <summary>
		/// Execute a non-query on the specific DBMS
		/// </summary>
		/// <param name="asSql">SQL command to be executed</param>
		/// <param name="aeType">Type of command</param>
		/// <param name="aoParams">Optional parameters</param>
		/// <returns>Number of records affected by the query</returns>
		public int ExecSql(string asSql, CommandType aeType, params IDataParameter[] aoParams)
		{
			int liResult = -1;

			//create a new command using ioConnection.CreateCommand
			using (IDbCommand loCmd = ioConnection.CreateCommand())
			{
				//properly convert the sql to specific DBMS
				loCmd.CommandText = ioDBMS.ConvertSqlParameters(asSql, ref aoParams);

				//set the command type to specified command type
				loCmd.CommandType = aeType;

				//if in transaction, connect the command to the
				//transaction
				if (IsInTransaction)
					loCmd.Transaction = DbTransaction;

				//if params is not null
				//	foreach parameter in the params
				//		add to the command parameters
				if (aoParams != null)
				{
					foreach (IDataParameter loParam in aoParams)
					{
						loCmd.Parameters.Add(loParam);
					}
				}

				//Execute the command and put the result back to
				// liResult
				liResult = loCmd.ExecuteNonQuery();

				// Cleared after execution for the same reason as in LoadDataSet.
				loCmd.Parameters.Clear();
			}
			return liResult;
		}
		/// <summary>
		/// Creates a reader for a SQL which allows execution of the SQL while reading
		/// </summary>
		/// <param name="asSql">SQL to be used ot create the Reader</param>
		/// <returns>The data reader to be used fore reading the SQL</returns>
		public IDataReader OpenSql(string asSql)
		{
			return OpenSql(asSql, CommandType.Text, null);
		}

		/// <summary>
		/// Creates a reader for a SQL which allows execution of the SQL while reading
		/// </summary>
		/// <param name="asSql">SQL to be used to create the Reader</param>
		/// <param name="aoParams">Optional parameters for the query</param>
		/// <returns>The data reader to be used for reading the SQL</returns>
		public IDataReader OpenSql(string asSql, params IDataParameter[] aoParams)
		{
			return OpenSql(asSql, CommandType.Text, aoParams);
		}

		/// <summary>
		/// Creates a reader for a SQL which allows execution of the SQL while reading
		/// </summary>
		/// <param name="asSql">SQL to be used to create the Reader</param>
		/// <param name="aeType">Type of command.</param>
		/// <returns>The data reader to be used for reading the SQL</returns>
		public IDataReader OpenSql(string asSql, CommandType aeType)
		{
			return OpenSql(asSql, aeType, null);
		}

		/// <summary>
		/// Creates a reader for a SQL which allows execution of the SQL while reading
		/// </summary>
		/// <param name="asSql">SQL to be used to create the Reader</param>
		/// <param name="aoParams">Optional parameters for the query</param>
		/// <param name="aeType">Type of command.</param>
		/// <returns>The data reader to be used for reading the SQL</returns>
		public IDataReader OpenSql(string asSql, CommandType aeType, params IDataParameter[] aoParams)
		{
			// Ownership passes to DataReader, which disposes it together with the reader; it is
			// disposed here only when the reader cannot be made.
			IDbCommand loCmd = ioConnection.CreateCommand();

			//Set the command type from the connection
			loCmd.CommandType = aeType;

			//This assumes that if the SQL is a Stored Proc, then use
			// query string as is
			if (aeType == CommandType.StoredProcedure)
				loCmd.CommandText = asSql;
			else
				//Converts Params names
				loCmd.CommandText = ioDBMS.ConvertSqlParameters(asSql, ref aoParams);

			//if in transaction, tie the command to the transaction
			if (IsInTransaction)
				loCmd.Transaction = DbTransaction;

			//if the parameter is not null
			//	foreach parameter in the params list
			//		place it in the command
			if (aoParams != null)
			{
				foreach (IDataParameter loParam in aoParams)
					loCmd.Parameters.Add(loParam);
			}

			//create a new DataReader from the command, executing the command in the process;
			// the command is disposed here when that fails
			DataReader loReader;
			try
			{
				loReader = new DataReader(loCmd);
			}
			catch
			{
				loCmd.Dispose();
				throw;
			}
			// Safe to clear after execution: the reader has already been produced, and the
			// parameters become free for reuse.
			loCmd.Parameters.Clear();
			return loReader;
		}

		/// <summary>
		/// Loads the results returned by a SQL query into a list
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <returns>The result set stored into a collection</returns>
		public List<object[]> LoadSql(string asSql)
		{
			return LoadSql(asSql, CommandType.Text, null);
		}

		/// <summary>
		/// Loads the results returned by a SQL query into a list
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aeType">Type of command.</param>
		/// <returns>The result set stored into a collection</returns>
		public List<object[]> LoadSql(string asSql, CommandType aeType)
		{
			return LoadSql(asSql, aeType, null);
		}

		/// <summary>
		/// Loads the results returned by a SQL query into a list
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the query</param>
		/// <returns>The result set stored into a collection</returns>
		public List<object[]> LoadSql(string asSql, params IDataParameter[] aoParams)
		{
			return LoadSql(asSql, CommandType.Text, aoParams);
		}

		/// <summary>
		/// Loads the results returned by a SQL query into a list
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aeType">Type of command.</param>
		/// <param name="aoParams">Parameters for the query</param>
		/// <returns>The result set stored into a collection</returns>
		public List<object[]> LoadSql(string asSql, CommandType aeType, params IDataParameter[] aoParams)
		{
			List<object[]> loCollection = new List<object[]>();
			using (IDataReader loReader = OpenSql(asSql, aeType, aoParams))
			{
				while (loReader.Read())
				{
					// A new array per row. Values are copied out while the row is current, so they
					// stay valid after the reader moves on.
					object[] loValues = new object[loReader.FieldCount];
					for (int i = 0; i < loReader.FieldCount; i++)
						loValues[i] = loReader[i];
					loCollection.Add(loValues);
				}
			}
			return loCollection;
		}

		/// <summary>
		/// Counts the number of records returned by a SQL query
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <returns>Count of records returned</returns>
		public int CountSql(string asSql)
		{
			return CountSql(asSql, null);
		}

		/// <summary>
		/// Counts the number of records returned by a SQL query
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <returns>Count of records returned</returns>
		public int CountSql(string asSql, params IDataParameter[] aoParams)
		{
			//Remove the ORDER BY clause
			// The query's own FROM is the first whole word FROM outside parentheses, so a column
			// such as date_from or a subquery in the select list is passed over.
			Match loFrom = Regex.Match(asSql, @"\bFROM\b", RegexOptions.IgnoreCase);
			while (loFrom.Success && asSql.Take(loFrom.Index).Sum(c => c == '(' ? 1 : c == ')' ? -1 : 0) != 0)
				loFrom = loFrom.NextMatch();
			int liIndex = loFrom.Success ? loFrom.Index : -1;
			if (liIndex < 0)
				throw new ConnectionException(Messages.MalformedSql);
			int liTotal;

			// Example: "select a from t where x=1 order by a" becomes "SELECT COUNT(*) from t
			// where x=1 ".
			string lsSql = "SELECT COUNT(*) " + asSql.Substring(liIndex);

			// The search runs on the rewritten query, which starts with "SELECT COUNT(*) ", so a
			// match can never be at index 0 and > 0 is enough.
			liIndex = lsSql.ToUpper().IndexOf("ORDER BY");
			if (liIndex > 0)
				lsSql = lsSql.Substring(0, liIndex);
			//create a new query from SELECT COUNT(*)
			// to either the end of ORDER BY or the end
			// of the string
			//set loTotal to the value returned by the
			//select
			if (SelectInto(lsSql, aoParams, out liTotal))
				return liTotal;
			//return loTotal
			else
				return 0;

		}

		/// <summary>
		/// Selects a result from a SQL into a dictionary
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <returns>The first row of a result set returned by a SQL query</returns>
		public IDictionary<string, object> SelectFirst(string asSql)
		{
			return SelectFirst(asSql, null);
		}
		/// <summary>
		/// Selects a result from a SQL into a dictionary
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <returns>The first row of a result set returned by a SQL query</returns>
		public IDictionary<string, object> SelectFirst(string asSql, params IDataParameter[] aoParams)
		{
			Dictionary<string, object> loResult = null;

			//create a new DataReader from OpenSql
			using (IDataReader loReader = OpenSql(asSql, aoParams))
			{
				//if the loReader is not at the end of the result (Read returns true)
				//	create a new dictionary from the columns, and use the Column
				//	name as the Key and the Value of the reader column as the Value
				//	(a repeated name keeps the last column's value)
				if (loReader.Read())
				{
					loResult = new Dictionary<string, object>();
					for (int i = 0; i < loReader.FieldCount; i++)
						loResult[loReader.GetName(i)] = loReader.GetValue(i);
				}
			}
			return loResult;
		}

		/// <summary>
		/// Selects a result from a SQL into a list of dictionary
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <returns>The result set returned by a SQL query in a form of list of dictionary</returns>
		public List<Dictionary<string, object>> SelectAll(string asSql)
		{
			return SelectAll(asSql, null);
		}

		/// <summary>
		/// Selects a result from a SQL into a list of dictionary
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <returns>The result set returned by a SQL query in a form of list of dictionary</returns>
		public List<Dictionary<string, object>> SelectAll(string asSql, params IDataParameter[] aoParams)
		{
			List<Dictionary<string, object>> loResult = new List<Dictionary<string, object>>();

			//create a new DataReader from OpenSql
			using (IDataReader loReader = OpenSql(asSql, aoParams))
			{
				//while the loReader is not at the end of the result (Read returns true)
				//	create a new dictionary from the columns, and use the Column
				//	name as the Key and the Value of the reader column as the Value
				while (loReader.Read())
				{
					Dictionary<string, object> loDict = new Dictionary<string, object>();
					for (int i = 0; i < loReader.FieldCount; i++)
						loDict[loReader.GetName(i)] = loReader.GetValue(i);
					loResult.Add(loDict);
				}
			}
			return loResult;
		}

		/// <summary>
		/// Selects a single value in SQL Query to be assigned to a string variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="asResult">Result that was assigned to string variable</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, out string asResult)
		{
			return SelectInto(asSql, null, out asResult);
		}
		/// <summary>
		/// Selects a single value in SQL Query to be assigned to a string variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <param name="asResult">Result that was assigned to string variable</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, IDataParameter[] aoParams, out string asResult)
		{
			object loResult;
			// A result with no rows throws RecordNotFoundException here. False is returned only
			// for a row whose first column is null or DBNull.
			SelectInto(asSql, aoParams, out loResult);
			if ((loResult != null) && (loResult != System.DBNull.Value))
			{
				// Trimmed, so a fixed-width value such as "AB  " comes back as "AB".
				asResult = Convert.ToString(loResult).Trim();
				return true;
			}
			else
			{
				// The out value is the empty string whenever the method returns false.
				asResult = "";
				return false;
			}
		}
		/// <summary>
		/// Selects a single value in SQL Query to be assigned to a long variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="alResult">Result that was assigned to long variable</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, out long alResult)
		{
			return SelectInto(asSql, null, out alResult);
		}

		/// <summary>
		/// Selects a single value in SQL Query to be assigned to a long variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <param name="alResult">Result that was assigned to long variable</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, IDataParameter[] aoParams, out long alResult)
		{
			object loResult;
			SelectInto(asSql, aoParams, out loResult);
			if ((loResult != System.DBNull.Value) && (loResult != null))
			{
				// Convert throws FormatException for non-numeric text and OverflowException for
				// values outside the long range.
				alResult = Convert.ToInt64(loResult);
				return true;
			}
			else
			{
				alResult = 0;
				return false;
			}
		}

		/// <summary>
		/// Selects from a SQL statement and directly into an Int32 variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aiResult">Integer value to be stored</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, out int aiResult)
		{
			return SelectInto(asSql, null, out aiResult);
		}

		/// <summary>
		/// Selects from a SQL statement and directly into an Int32 variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <param name="aiResult">Integer value to be stored</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, IDataParameter[] aoParams, out int aiResult)
		{
			object loResult;
			SelectInto(asSql, aoParams, out loResult);
			if ((loResult != System.DBNull.Value) && (loResult != null))
			{
				// A value such as 3000000000 does not fit in Int32 and throws OverflowException.
				aiResult = Convert.ToInt32(loResult);
				return true;
			}
			else
			{
				aiResult = 0;
				return false;
			}
		}

		/// <summary>
		/// Selects from a SQL statement and directly into a Double variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="adResult">Double value to be stored</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, out double adResult)
		{
			return SelectInto(asSql, null, out adResult);
		}

		/// <summary>
		/// Selects from a SQL statement and directly into a Double variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <param name="adResult">Double value to be stored</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, IDataParameter[] aoParams, out double adResult)
		{
			object loResult;
			SelectInto(asSql, aoParams, out loResult);
			if ((loResult != System.DBNull.Value) && (loResult != null))
			{
				adResult = Convert.ToDouble(loResult);
				return true;
			}
			else
			{
				adResult = 0.0;
				return false;
			}
		}

		/// <summary>
		/// Selects from a SQL statement and directly into a Decimal variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="adcResult">Decimal value to be stored</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, out decimal adcResult)
		{
			return SelectInto(asSql, null, out adcResult);
		}

		/// <summary>
		/// Selects from a SQL statement and directly into a Decimal variable
		/// </summary>
		/// <param name="asSql">Sql Query</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <param name="adcResult">Decimal value to be stored</param>
		/// <returns>False if the result is null or DBNull otherwise returns True</returns>
		public bool SelectInto(string asSql, IDataParameter[] aoParams, out decimal adcResult)
		{
			object loResult;
			SelectInto(asSql, aoParams, out loResult);
			if ((loResult != System.DBNull.Value) && (loResult != null))
			{
				adcResult = Convert.ToDecimal(loResult);
				return true;
			}
			else
			{
				adcResult = 0;
				return false;
			}
		}

		/// <summary>
		/// Selects from a SQL statement and directly into an object variable
		/// </summary>
		/// <param name="asSql">SQL that return a query that has at least one column</param>
		/// <param name="aoParams">Parameters for the SQL Query</param>
		/// <param name="aoResult">Value of the first column in the query</param>
		public void SelectInto(string asSql, IDataParameter[] aoParams, out object aoResult)
		{
			using (IDataReader loReader = OpenSql(asSql, aoParams))
			{
				// Only the first row and first column are read. Any further rows or columns are
				// ignored.
				if (!loReader.Read())
					throw new RecordNotFoundException(Messages.RecordNotFound);
				aoResult = loReader.GetValue(0);
			}
		}
		#endregion Executions

		#region Overridable Methods
		/// <summary>
		/// Commit, Rollback, IsInTransaction, Transaction and every command built here read the
		/// transaction through this property, so an override changes all of them.
		/// </summary>
		protected virtual IDbTransaction DbTransaction
		{
			get
			{
				return ioDbTransaction;
			}
			set
			{
				ioDbTransaction = value;
			}
		}

		/// <summary>
		/// Called when the connection has been opened
		/// </summary>
		protected virtual void OnOpen()
		{
		}

		/// <summary>
		/// Called when the connection has been closed
		/// </summary>
		protected virtual void OnClose()
		{
		}

		protected void ForceTrans()
		{
			// Commit and Rollback without a started transaction throw ConnectionException instead
			// of a NullReferenceException.
			if (DbTransaction == null)
				throw new ConnectionException(Messages.NoTransactionStarted);

		}

		/// <summary>
		/// Raises the StateChange event
		/// </summary>
		protected virtual void OnStateChange()
		{
			// Handlers run synchronously on the thread that opened or closed the connection.
			if (StateChange != null)
				StateChange(this, EventArgs.Empty);
		}

		/// <summary>
		/// Ensures the connection is closed
		/// </summary>
		protected void ForceClosed()
		{
			// Throws instead of closing, leaving the decision to close with the caller.
			if (IsActive)
				throw new ConnectionException(Messages.CannotChangeDBMS);
		}
		#endregion
		/// <summary>
		/// A sublcass of IDataReader that allows for a command to stay open while allowing
		/// the reader to iterate through the result set
		/// </summary>
		protected class DataReader : IDataReader
		{
			private IDbCommand ioCommand;
			private IDataReader ioReader;

			public DataReader(IDbCommand aoCommand)
			{
				ioCommand = aoCommand;
				// Executing in the constructor means the wrapper always holds an open reader once
				// constructed.
				ioReader = ioCommand.ExecuteReader();
			}

			#region IDataReader Members

			public int RecordsAffected
			{
				get { return ioReader.RecordsAffected; }
			}

			public bool IsClosed
			{
				// Reports closed only after Dispose has nulled the inner reader. Closing the inner
				// reader directly does not change this.
				get { return ioReader == null; }
			}

			public bool NextResult()
			{
				return ioReader.NextResult();
			}

			public void Close()
			{
				// Closing also disposes the owned command, so a wrapper cannot be read again after
				// Close.
				ioReader.Close();
				Dispose();
			}

			public bool Read()
			{
				return ioReader.Read();
			}

			public int Depth
			{
				get { return ioReader.Depth; }
			}

			public DataTable GetSchemaTable()
			{
				return ioReader.GetSchemaTable();
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				if (ioReader != null)
					ioReader.Dispose();
				if (ioCommand != null)
					ioCommand.Dispose();
				// Nulling both fields makes a second Dispose, and a Dispose after Close, a no-op.
				ioReader = null;
				ioCommand = null;
			}

			#endregion

			#region IDataRecord Members

			public int GetInt32(int i)
			{
				return ioReader.GetInt32(i);
			}

			public object this[string name]
			{
				get { return ioReader[name]; }
			}

			object IDataRecord.this[int i]
			{
				get { return ioReader[i]; }
			}

			public object GetValue(int i)
			{
				return ioReader.GetValue(i);
			}

			public bool IsDBNull(int i)
			{
				return ioReader.IsDBNull(i);
			}

			public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
			{
				return ioReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
			}

			public byte GetByte(int i)
			{
				return ioReader.GetByte(i);
			}

			public System.Type GetFieldType(int i)
			{
				return ioReader.GetFieldType(i);
			}

			public decimal GetDecimal(int i)
			{
				return ioReader.GetDecimal(i);
			}

			public int GetValues(object[] values)
			{
				return ioReader.GetValues(values);
			}

			public string GetName(int i)
			{
				return ioReader.GetName(i);
			}

			public int FieldCount
			{
				get { return ioReader.FieldCount;}
			}

			public long GetInt64(int i)
			{
				return ioReader.GetInt64(i);
			}

			public double GetDouble(int i)
			{
				return ioReader.GetDouble(i);
			}

			public bool GetBoolean(int i)
			{
				return ioReader.GetBoolean(i);
			}

			public System.Guid GetGuid(int i)
			{
				return ioReader.GetGuid(i);
			}

			public System.DateTime GetDateTime(int i)
			{
				return ioReader.GetDateTime(i);
			}

			public int GetOrdinal(string name)
			{
				return ioReader.GetOrdinal(name);
			}

			public string GetDataTypeName(int i)
			{
				return ioReader.GetDataTypeName(i);
			}

			public float GetFloat(int i)
			{
				return ioReader.GetFloat(i);
			}

			public IDataReader GetData(int i)
			{
				return ioReader.GetData(i);
			}

			public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
			{
				return ioReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
			}

			public string GetString(int i)
			{
				return ioReader.GetString(i);
			}

			public char GetChar(int i)
			{
				return ioReader.GetChar(i);
			}

			public short GetInt16(int i)
			{
				return ioReader.GetInt16(i);
			}

			#endregion
		}
        #region member variables

		/// <summary>
		/// A Map of available DBMS
		/// </summary>
		private static Hashtable soDBMSList;

		/// <summary>
		/// Underlying connection
		/// </summary>
		private IDbConnection ioConnection = null;
		/// <summary>
		/// Current DBMS
		/// </summary>
		private DBMSInfo ioDBMS;
		/// <summary>
		/// Current transaction
		/// </summary>
		private IDbTransaction ioDbTransaction;
		#endregion
		#region IDbConnection Members


		/// <summary>
		/// IDbConnection implementation to begin a transaction
		/// </summary>
		/// <param name="aeLevel">Isolation level of the transaction</param>
		/// <returns>The transaction</returns>
		IDbTransaction IDbConnection.BeginTransaction(IsolationLevel aeLevel)
		{
			// The interface form returns the transaction itself, where the public overloads return
			// only a bool.
			BeginTransaction(aeLevel);
			return DbTransaction;
		}

		/// <summary>
		/// IDbConnection implementation to begin a transaction
		/// </summary>
		/// <returns>The transaction</returns>
		IDbTransaction IDbConnection.BeginTransaction()
		{
			BeginTransaction();
			return DbTransaction;
		}

		/// <summary>
		/// Gets or sets the connection string
		/// </summary>
		public string ConnectionString
		{
			get
			{
				// Built from ioProperties, not read from the underlying connection, so it reflects
				// edits not yet applied by Open.
				return ioProperties.ToString(ioDBMS.Separator);
			}
			set
			{
				// The string can only be replaced while closed, because Open rewrites the
				// underlying string from ioProperties.
				if (IsActive)
					throw new ConnectionException(Messages.CannotChangeConnectionString);
				// The string is parsed into ioProperties with the current DBMS's separator.
				ioProperties.SetString(value, ioDBMS.Separator);
			}
		}

		public string NormalizedConnectionString
		{
			get
			{
				try
				{
					// Parsing with SqlConnectionStringBuilder throws for non-SQL Server strings.
					// The catch below then returns the plain string.
					SqlConnectionStringBuilder loString
						= new SqlConnectionStringBuilder(this.ConnectionString);

					string root_namespace = @"root\Microsoft\SqlServer";

					// Lists the child namespaces of root\Microsoft\SqlServer on the local machine
					// and keeps those named "ComputerManagement...". The first one found is used.
					var InstancesList = from m in new ManagementClass(new ManagementScope(root_namespace),
						   new ManagementPath("__namespace"), null).GetInstances().Cast<ManagementObject>()
										where m["Name"].ToString().StartsWith("ComputerManagement")
										select m["Name"].ToString();

					string NamespaceName = InstancesList.FirstOrDefault();

					// Without such a namespace there is no alias information, so the string is
					// returned unchanged.
					if (String.IsNullOrEmpty(NamespaceName))
						return this.ConnectionString;

					// Builds a WMI path on the local machine name under the namespace found above.
					string RemoteNamespace = string.Format(@"\\{0}\{1}\{2}", System.Environment.MachineName, root_namespace, NamespaceName);

					var remoteScope = new ManagementScope(RemoteNamespace);
					var manageClass = new ManagementClass(remoteScope, new ManagementPath("SqlServerAlias"), null);

					manageClass.Get();
					foreach (ManagementObject oInst in manageClass.GetInstances())
					{
						// Only an exact alias match against Data Source is replaced, and the first
						// matching alias wins. A Data Source that is not an alias is left
						// unchanged.
						if
						(oInst.GetPropertyValue
							("AliasName").Equals(loString.DataSource))
						{
							loString.DataSource = oInst.GetPropertyValue("ServerName").ToString();
							break;
						}
					}

					return loString.ToString();
				}
				catch
				{
					return this.ConnectionString;
				}
			}
		}

		/// <summary>
		/// Gets the name of the current database
		/// </summary>
		public string Database
		{
			get { return ioConnection.Database; }
		}
		/// <summary>
		/// Changes the database name implementation
		/// </summary>
		/// <param name="asDatabaseName">Name of the database to change to</param>
		public void ChangeDatabase(string asDatabaseName)
		{
			ioConnection.ChangeDatabase(asDatabaseName);
		}
		/// <summary>
		/// IDbConnection implementation to create command
		/// </summary>
		/// <returns>Command object from the connection</returns>
		IDbCommand IDbConnection.CreateCommand()
		{
			return ioConnection.CreateCommand();
		}
		/// <summary>
		/// Gets the connection timeout
		/// </summary>
		public int ConnectionTimeout
		{
			get { return ioConnection.ConnectionTimeout; }
		}

		public virtual void Dispose()
		{
			// A second call finds the fields already released.
			if (ioConnection == null) return;
			// The physical connection is closed regardless of the nesting counter.
			ioConnection.Close();
			ioConnection.Dispose();
			ioProperties.Clear();
			// Fields are nulled, so the instance cannot be used again after Dispose.
			ioProperties = null;
			ioConnection = null;
		}

		#endregion
	}
}
