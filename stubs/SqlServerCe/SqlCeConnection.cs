// Plain stand-in for SQL Server Compact's SqlCeConnection (System.Data.SqlServerCe), a Windows-native
// engine that is not served: it keeps its connection string and its open or closed state, no more.
using System;
using System.Data;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeConnection : IDisposable
	{
		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		public string ConnectionString { get; }

		public ConnectionState State { get; private set; } = ConnectionState.Closed;

		public void Open()
		{
			if (string.IsNullOrWhiteSpace(ConnectionString))
			{
				throw new InvalidOperationException("The ConnectionString property has not been initialized.");
			}

			State = ConnectionState.Open;
		}

		public void Dispose()
		{
			State = ConnectionState.Closed;
		}
	}
}
