// Stand-in for the CMS host's data-access library (namespaces Telerik.DataAccess and
// Telerik.DataAccess.CustomTypes): wires a content provider to the object mapper, and holds the schema
// upgrade exception and the UTC date column attribute, kept plain.
using System;
using System.Configuration;
using System.Configuration.Provider;
using System.Reflection;
using Nolics.ORMapper.Base;

namespace Telerik.DataAccess
{
    public static class DataConnection
    {
        /// <summary>Registers the mapped classes of the assembly with the mapper.</summary>
        public static void Initialize(bool flag, Assembly assembly)
        {
            OdbDataProvider.RegisterAssembly(assembly);
        }
    }

    public static class NolicsHelper
    {
        private const string DefaultProviderType = "Telerik.Cms.Engine.Data.Providers.GCSql2005Provider, Telerik.Cms.Engine.Data";

        /// <summary>
        /// Creates the mapper provider whose type the connection string's providerName names (an
        /// assembly-qualified type name; GCSql2005Provider when it names none) over that connection
        /// string, and gives it the name.
        /// </summary>
        public static OdbDataProvider SetConnection(string connectionStringName, string name)
        {
            ConnectionStringSettings settings = ConfigurationManager.ConnectionStrings[connectionStringName];
            string typeName = settings.ProviderName;
            // Left out, providerName reads as the configuration's default (an ADO.NET name on .NET).
            if (string.IsNullOrEmpty(typeName) || settings.ElementInformation.Properties["providerName"].ValueOrigin == PropertyValueOrigin.Default)
                typeName = DefaultProviderType;
            var provider = (OdbDataProvider)Activator.CreateInstance(Type.GetType(typeName, true), connectionStringName);
            provider.Name = name;
            return provider;
        }
    }

    /// <summary>Thrown when the database schema needs an upgrade that the provider may not run.</summary>
    public class ProviderDatabaseUpgradeException : ProviderException
    {
        public ProviderDatabaseUpgradeException(ProviderBase provider)
            : base("The provider's database schema must be upgraded, which needs full trust.") { }
    }
}

namespace Telerik.DataAccess.CustomTypes
{
    /// <summary>A DateTime column stored in UTC and read back as local time; unset (MinValue) is stored as null.</summary>
    public class UtcDateTimeValueAttribute : FieldValueAttribute
    {
        public static DateTime ValueFromDS(object value)
        {
            if (value == null || value is DBNull)
                return DateTime.MinValue;
            return DateTime.SpecifyKind(Convert.ToDateTime(value), DateTimeKind.Utc).ToLocalTime();
        }

        public static object ValueToDS(DateTime value)
        {
            if (value == DateTime.MinValue)
                return DBNull.Value;
            return value.ToUniversalTime();
        }
    }
}
