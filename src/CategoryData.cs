namespace Telerik.Cms.Engine.Data
{
    using System;
	using Nolics.ORMapper.Base;

	///<summary>Schema Name: sf_CmsCategory</summary>
	[NObjectAttribute(TableName="sf_CmsCategory", ClassName="CmsCategory")]
	[DataSourceAttribute()]
	public partial class Category : Telerik.Cms.Engine.ICategory, Nolics.ORMapper.Base.IOdbEventCreate {
		/// <summary>Security manager used to check whether a role is unrestricted</summary>
		private Telerik.Security.SecurityManager securityManager;
		/// <summary>Name of content provider, this Category belongs to</summary>
		private string contentProviderName;
		/// <summary>Name of security provider, this Category belongs to</summary>
		private string securityProviderName;
		/// <summary>ApplicationPermissions assigned to this Category by role</summary>
		private System.Collections.Generic.IDictionary<string, Telerik.Security.Permissions.ApplicationPermission> permissions;
		/// <summary>Number of content items, this Category contains</summary>
		private int contentCount;

		public int ContentCount { get { return this.contentCount; } set { this.contentCount = value; } }

		/// <summary>This method gets called whenever a new instance of the object is created and owned by a SqlDataProvider instance</summary>
		public void CreateObject(Nolics.ORMapper.Base.OdbDataProvider provider) {
			// Stamped with local time, not UTC, when the mapper creates a new owned instance.
			this.DateCreated = System.DateTime.Now;
		}

		#region ISecured Members
		/// <summary>Visits all security roles and collects all ApplicationPermissions where the name matches</summary>
		/// <param name="roles">Names of the different roles</param>
		public Telerik.Security.Permissions.ApplicationPermission GetPermission(params string[] roles) {
			Telerik.Security.Permissions.ApplicationPermission result = null;
			if (roles != null) {
				foreach (string n in roles) {
					// A role the security manager reports as unrestricted contributes full
					// permission, which is unioned with whatever was gathered so far; the loop
					// keeps going so the other roles still add their entries.
					if (this.securityManager.IsRoleUnrestricted(n)) { result = (new Telerik.Security.Permissions.ApplicationPermission(System.Security.Permissions.PermissionState.Unrestricted)).Union(result); }
					Telerik.Security.Permissions.ApplicationPermission ap;
					if (this.Permissions.TryGetValue(n, out ap)) { result = ap.Union(result); }
				}
				Telerik.Security.Permissions.ApplicationPermission ap_;
				// The "everyone" entry is merged once after the loop and only when a roles array
				// was passed; a null array skips it and yields an empty permission.
				if (this.Permissions.TryGetValue("everyone", out ap_)) { result = ap_.Union(result); }
			}
			// When no role matched, an empty ApplicationPermission is returned rather than null,
			// so callers can always inspect the result.
			if (result == null) { result = new Telerik.Security.Permissions.ApplicationPermission(); }
			return result;
		}
		/// <summary>Does nothing at this level; no permissions are set and no database persistence of any kind is performed
		/// <para>Use Telerik.Security.Permissions.ApplicationPermissions instead to set the permissions</para></summary>
		/// <param name="grant">Flags to be set for permission</param>
		/// <param name="deny">Flags to be deny for permission</param>
		/// <param name="roles">The roles to be permissed</param>
		public void SetPermissions(int grant, int deny, params string[] roles) {}

		/// <summary> Returns a IDictionary[string, ApplicationPermission] of permissions assigned to this Category</summary>
		public System.Collections.Generic.IDictionary<string, Telerik.Security.Permissions.ApplicationPermission> Permissions {
			get {
				// Created lazily so the getter never returns null, even before any permission was
				// added.
				if (this.permissions == null) { this.permissions = new System.Collections.Generic.Dictionary<string, Telerik.Security.Permissions.ApplicationPermission>(); }
				return this.permissions;
			}
		}
		/// <summary> returns null at this level</summary>
		public Telerik.Security.Permissions.ISecured Parent { get { return null; } set {} }

		/// <summary>Returns CrudRights</summary>
		public Telerik.Security.Permissions.Rights GetRights() { return Telerik.Security.Permissions.CrudRights.Instance; }
		#endregion
		/// <summary>Name of security provider this content provider supplies when using this provider to save securityinformation</summary>
		public string SecurityProviderName {
			get {
				// The security provider name is resolved from the content provider on first read
				// and cached; it stays empty when no content provider name is known.
				if (string.IsNullOrEmpty(this.securityProviderName) && !string.IsNullOrEmpty(this.contentProviderName))
					this.securityProviderName = Telerik.Cms.Engine.ContentManager.Providers[this.contentProviderName].SecurityProviderName;
				return this.securityProviderName;
			}
		}
		/// <summary>Name of the content provider</summary>
		public string ContentProviderName { get { return this.contentProviderName; } }
	}
}
