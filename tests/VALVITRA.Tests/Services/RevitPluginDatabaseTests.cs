using System.Data;
using System.Data.SqlClient;
using SelveNia.Services.Data.Database;
using SelveNia.Services.Data.Database.Implementation;
using Xunit;

namespace VALVITRA.Tests.Services
{
	public class RevitPluginDatabaseTests
	{
		[Fact]
		public void OpensOneConnectionOnFirstUseReusesItAndDisposesIt()
		{
			var database = new RevitPluginDatabase("Data Source=CatalogDatabase.sdf");

			// The first access opens the connection, and later ones return that same instance.
			var connection = database.GetInstance;
			Assert.Equal(ConnectionState.Open, connection.State);
			Assert.Same(connection, database.GetInstance);

			database.Dispose();
			Assert.Equal(ConnectionState.Closed, connection.State);

			var shared = new SqlConnection("Data Source=catalog");
			new Repository<string, RevitPluginDataContext>(new RevitPluginDataContext(shared, true)).Dispose();
			// SqlConnection clears its connection string when disposed, so an unchanged string
			// shows the connection passed in with true was left undisposed.
			Assert.Equal("Data Source=catalog", shared.ConnectionString);
		}
	}
}
