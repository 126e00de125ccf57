using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Data.SqlServerCe;
using System.Threading;


namespace Brimeto.SSM.Persistence
{
	/// <summary>
	/// Hands out one open connection per managed thread, so nested operations on a thread reuse the
	/// same connection.
	/// </summary>
	class SqlCeConnectionPool : IDisposable
	{
		private static TraceSwitch ConnectionPoolSwitch = new TraceSwitch("ConnectionPool", "Lifetime managment of the SQL CE thread pool");

		public string ConnectionString { get; private set; }


		public SqlCeConnectionPool(string connectionString)
		{
			threadConnectionMap = new Dictionary<int, SqlCeConnection>();

			ConnectionString = connectionString;
		}

		public SqlCeConnection Connection 
		{ 
			get
			{
				int threadId;
				SqlCeConnection outConnection;

				// The lock makes lookup and insert atomic; without it two threads could race on
				// the dictionary.
				lock(this.threadConnectionMap)
				{
					threadId = Thread.CurrentThread.ManagedThreadId;
					outConnection = null;

					if (this.threadConnectionMap.ContainsKey(threadId))
					{
						outConnection = this.threadConnectionMap[threadId];
					}
					else
					{
						// A connection opened here stays open and mapped to its thread id until
						// Dispose, even after that thread ends.
						outConnection = new SqlCeConnection(this.ConnectionString);
						outConnection.Open();
						threadConnectionMap.Add(threadId, outConnection);
					}

					return outConnection;
				}
			}
		}

		/// <summary>
		/// Closes every pooled connection and empties the map under the same lock as Connection, so
		/// later Connection reads open new connections.
		/// </summary>
		public void Dispose()
		{
			lock(this.threadConnectionMap)
			{
				foreach(KeyValuePair<int, SqlCeConnection> poolMapEntry in this.threadConnectionMap)
				{
					poolMapEntry.Value.Close();
				}

				this.threadConnectionMap.Clear();
			}
		}

		private Dictionary<int, SqlCeConnection> threadConnectionMap;


	}


	// .Net for Compact Framework does not support the MARS connection option of
	// typical ADO.Net providers.  Consequently nested database operations must be
	// 1) implemented as stored procedures (not supported by SQL CE)
	// 2) chained thorugh C# code (which we do here by pooling connection through the
	// current thread) or
	// 3) Implemented as linq op's that generate nested SQL statements (deprecated
	// as we don't understand behavior changes on connection state).
}
