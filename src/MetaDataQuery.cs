using System;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Xml;
using System.Collections.Generic;
namespace Telerik.Cms.Engine.Data
{
    /// <summary>
    /// Adds a MetaData Query on top of the Query class to allow users to query MetaData items.
    /// </summary>
    public class MetaDataQuery : Nolics.ORMapper.Base.Query<MetaData>, IDynamicFields, IDynamicINFields
    {

		/// <summary>
		/// Gets or sets the base fields
		/// </summary>
        public Dictionary<string, Type> Fields
        {
            // Exposes the field-name-to-type map of the dynamic field interfaces; as an
            // auto-property it is null until assigned.
            get;
            set;
        }
    }
}
