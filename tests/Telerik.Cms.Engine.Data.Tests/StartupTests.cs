// Job 1: the provider's start-up (schema upgrade, stored schema version) and its variables.
using System.Reflection;
using Telerik.Cms.Engine.Data.Providers;
using Xunit;

namespace Telerik.Cms.Engine.Data.Tests
{
    public class StartupTests
    {
        static readonly string Build = typeof(DefaultProvider).Assembly.GetName().Version.Build.ToString();

        [Fact]
        public void Start_on_an_empty_database_creates_the_schema_and_records_the_build()
        {
            // Recreate leaves the database empty, so this start has to create the schema.
            TestDatabase.Recreate();
            var provider = TestDatabase.StartProvider("StartupContent", "startapp");

            Assert.Equal("startapp", provider.Application);
            Assert.Equal(Build, provider.GetVariable("SchemaVersion", true));
            // These checks use information_schema with DATABASE() and compare lower-case names.
            Assert.Equal(1L, TestDatabase.Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = 'sf_cmscontentbase'"));
            Assert.Equal(1L, TestDatabase.Scalar("SELECT COUNT(*) FROM information_schema.routines WHERE routine_schema = DATABASE() AND routine_name = 'sf_GetCntMetaData'"));
            Assert.Equal("Stores content, its language versions and meta-data in a database.", provider.Description);
        }

        [Fact]
        public void The_upgrade_runs_only_when_the_stored_version_differs_from_the_build()
        {
            TestDatabase.Recreate();
            TestDatabase.StartProvider("StartupContent", "startapp");
            // The first start has already stored the current build, so dropping this table tests
            // whether a restart notices.
            TestDatabase.Scalar("DROP TABLE sf_CmsTag");

            // The stored version still equals the build, so no upgrade runs and the table stays
            // missing.
            TestDatabase.StartProvider("StartupContent", "startapp");
            Assert.Equal(0L, TestDatabase.Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = 'sf_cmstag'"));

            // Storing "1", a value different from the build, makes the next start upgrade: it
            // recreates sf_CmsTag and writes the build back.
            TestDatabase.StartProvider("StartupContent", "startapp").SetVariable("SchemaVersion", "1", true);
            var provider = TestDatabase.StartProvider("StartupContent", "startapp");
            Assert.Equal(1L, TestDatabase.Scalar("SELECT COUNT(*) FROM information_schema.tables WHERE table_schema = DATABASE() AND table_name = 'sf_cmstag'"));
            Assert.Equal(Build, provider.GetVariable("SchemaVersion", true));
        }

        [Fact]
        public void Variables_are_kept_per_application_and_globally()
        {
            var first = TestDatabase.StartProvider("FirstContent", "first");
            var second = TestDatabase.StartProvider("SecondContent", "second");

            // A variable that was never set reads as an empty string.
            Assert.Equal(string.Empty, first.GetVariable("Greeting"));
            first.SetVariable("Greeting", "hello");
            first.SetVariable("Greeting", "hi");
            first.SetVariable("Greeting", "shared", true);

            Assert.Equal("hi", first.GetVariable("Greeting"));
            Assert.Equal(string.Empty, second.GetVariable("Greeting"));
            Assert.Equal("shared", second.GetVariable("Greeting", true));
            // The two writes for "first" leave a single row, and the global one adds a second.
            Assert.Equal(2L, TestDatabase.Scalar("SELECT COUNT(*) FROM sf_Variable WHERE Name = 'Greeting'"));
        }
    }
}
