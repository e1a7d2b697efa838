// Shared helpers of the tests: start a DefaultProvider as the host does, and reach the test database.
using System.Collections.Specialized;
using System.Configuration;
using MySqlConnector;
using Telerik.Cms.Engine.Data.Providers;
using Xunit;

// The tests share one database and the static ContentManager.Providers: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Telerik.Cms.Engine.Data.Tests
{
    public static class TestDatabase
    {
        public const string ConnectionName = "CmsDatabase";

        // The host's part: create the provider, initialize it from its config and register it under its name.
        public static DefaultProvider StartProvider(string name, string application, string connectionName = ConnectionName)
        {
            var config = new NameValueCollection { { "connectionStringName", connectionName }, { "applicationName", application } };
            var provider = new DefaultProvider();
            provider.Initialize(name, config);
            ContentManager.Providers[name] = provider;
            return provider;
        }

        // Drops and recreates the test database, for a test that needs an empty one.
        public static void Recreate()
        {
            var builder = new MySqlConnectionStringBuilder(ConfigurationManager.ConnectionStrings[ConnectionName].ConnectionString);
            string database = builder.Database;
            builder.Database = "";
            MySqlConnection.ClearAllPools();
            Execute(builder.ConnectionString, "DROP DATABASE IF EXISTS " + database + "; CREATE DATABASE " + database);
        }

        // Runs a query against the test database and returns the first column of the first row.
        public static object Scalar(string sql, params MySqlParameter[] parameters)
        {
            return Execute(ConfigurationManager.ConnectionStrings[ConnectionName].ConnectionString, sql, parameters);
        }

        static object Execute(string connectionString, string sql, params MySqlParameter[] parameters)
        {
            using (var connection = new MySqlConnection(connectionString))
            {
                connection.Open();
                var command = connection.CreateCommand();
                command.CommandText = sql;
                command.Parameters.AddRange(parameters);
                return command.ExecuteScalar();
            }
        }
    }
}
