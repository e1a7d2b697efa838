// Stand-in for the CMS host's framework libraries (namespaces Telerik, Telerik.Caching, Telerik.Security[.Permissions],
// Telerik.Localization, Telerik.Versioning, Telerik.Framework): only what the content provider calls, kept plain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Web.Caching;

namespace Telerik
{
    /// <summary>Raised before a provider command; setting Cancel stops it. Of its data only the command name is kept.</summary>
    public class ExecutingEventArgs : CancelEventArgs
    {
        public ExecutingEventArgs(string commandName, object dataItem)
        {
            CommandName = commandName;
        }

        public string CommandName { get; private set; }
    }

    /// <summary>Raised after a provider command. Of its data only the command name is kept.</summary>
    public class ExecutedEventArgs : EventArgs
    {
        public ExecutedEventArgs(string commandName, Guid itemId, Type itemType, object dataItem = null)
        {
            CommandName = commandName;
        }

        public string CommandName { get; private set; }
    }

    public interface IEventExecute
    {
        event EventHandler<ExecutingEventArgs> Executing;
        event EventHandler<ExecutedEventArgs> Executed;
    }

    public static class ApplicationHelper
    {
        /// <summary>The provider's applicationName setting, or "/" (the site root) when it has none.</summary>
        public static string GetApplication(NameValueCollection config)
        {
            string app = config["applicationName"];
            return string.IsNullOrEmpty(app) ? "/" : app;
        }
    }
}

namespace Telerik.Caching
{
    public interface ICacheSettings { }

    public class CachingManager { }

    public interface ICacheableItem
    {
        bool RequireCaching { get; }
        ICacheSettings CacheSettings { get; }
        CachingManager Cache { get; }
        CacheDependency GetDependency();
    }
}

namespace Telerik.Security
{
    public class SecurityManager
    {
        public SecurityManager(string providerName) { }

        /// <summary>The name of the current thread's user; empty when there is none.</summary>
        public static string GetCurrentUserName()
        {
            return Thread.CurrentPrincipal?.Identity?.Name ?? string.Empty;
        }

        /// <summary>No role has unrestricted rights here.</summary>
        public bool IsRoleUnrestricted(string roleName)
        {
            return false;
        }
    }
}

namespace Telerik.Security.Permissions
{
    public class Rights { }

    public class CrudRights : Rights
    {
        public static readonly CrudRights Instance = new CrudRights();
    }

    public class ApplicationPermission
    {
        /// <summary>No rights model stands behind this number here.</summary>
        public const int DefaultOwnerRights = 0;

        public ApplicationPermission() { }

        public ApplicationPermission(System.Security.Permissions.PermissionState state)
        {
            IsUnrestricted = state == System.Security.Permissions.PermissionState.Unrestricted;
        }

        public bool IsUnrestricted { get; private set; }

        public ApplicationPermission Union(ApplicationPermission other)
        {
            return new ApplicationPermission { IsUnrestricted = IsUnrestricted || (other != null && other.IsUnrestricted) };
        }
    }

    public interface ISecured
    {
        ApplicationPermission GetPermission(params string[] roles);
        void SetPermissions(int grant, int deny, params string[] roles);
        IDictionary<string, ApplicationPermission> Permissions { get; }
        ISecured Parent { get; set; }
        Rights GetRights();
    }

    public interface IOwnership
    {
        string Owner { get; set; }
        int DefaultOwnerRights { get; }
    }
}

namespace Telerik.Localization
{
    public static class LocalizationManager
    {
        /// <summary>The site's default language: here the current UI culture.</summary>
        public static CultureInfo DefaultCulture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
        }
    }
}

namespace Telerik.Versioning
{
    /// <summary>The store of versioned copies of content items. This stand-in keeps none.</summary>
    public class VersionManager
    {
        public IList GetItems(Guid itemId, CultureInfo culture)
        {
            return new ArrayList();
        }
    }
}

namespace Telerik.Framework
{
    // Nothing of this namespace is used; ContentVersion.cs imports it, so it must exist.
    internal static class NamespaceMarker { }
}
