using System;
using System.Collections.Generic;
using Telerik.Cms.Engine;
using Telerik.Cms.Engine.Data;
using Telerik.Versioning;

namespace Telerik.Cms.Engine.Data
{
	public class ContentVersionQuery : Nolics.ORMapper.Base.Query<ContentVersion>, IDynamicINFields
	{
		/// <summary>
		/// Field names mapped to their types, read through IDynamicINFields. The field is null
		/// until it is assigned.
		/// </summary>
		private Dictionary<string, Type> fields;

		public Dictionary<string, Type> Fields
		{
			get { return fields; }
			set { fields = value; }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ContentVersionQuery"/> class.
		/// </summary>
		public ContentVersionQuery()
		{
			
			
		}
	}
}
