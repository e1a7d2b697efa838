/*
 * Runs the stored procedure sf_GetCntMetaData as a query procedure that returns MetaData rows for
 * one content ID. The static GetResults creates the query, sets ContentID and loads all rows. The
 * save override writes that ID into the serialization info after the base data is saved. A
 * separate toolbox class reports the query type to the designer.
 */
using System;
using System.ComponentModel;
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Designer;

// Telerik.Cms.Engine.Data.CntMetaDataQuery

namespace Telerik.Cms.Engine.Data
{
	#region QueryProceduresCode
	[QueryProcedure("CntMetaDataQuery" // query procedure class
		, ProcedureName = "sf_GetCntMetaData"
	)]
	[ToolboxItem(false)]
	public class CntMetaDataQuery : Nolics.ORMapper.Base.QueryProcedure<Telerik.Cms.Engine.Data.MetaData>
	{ 
		private System.Guid _fld__ContentID;
		
		public CntMetaDataQuery()
		{
		}

		#region Parameters
		// NOTE: be sure to maintain the underscore in parameter names
		[QueryCondition(QueryCondition.Equals, ConditionField = "ContentID")]
		[GuidValue]
		public virtual System.Guid ContentID
		{
			get { return _fld__ContentID; }
			set 
			{ 
				_fld__ContentID = value;
			}
		}
		#endregion


		protected override void nn_SaveQueryData(OdbQuerySerialization serInfo)
		{ 
			base.nn_SaveQueryData(serInfo);

			serInfo.SetValue("ContentID", this, GuidValueAttribute.ValueToDS( _fld__ContentID ), GuidValueAttribute.ValueToDS( _fld__ContentID ), typeof( System.Guid ) );
		}

		public static CntMetaDataQuery GetResults(
		  System.Guid p__ContentID 
			)
		{ 
			CntMetaDataQuery res = new CntMetaDataQuery();
			
			res.ContentID = p__ContentID;
			// ContentID is set before LoadAll so that the load runs with the caller's ID rather
			// than the default empty Guid.
			res.LoadAll();
			
			return res;
		}


	}
	/// <summary>
	/// CntMetaDataQuery_TB class. 
	/// Toolbox item for class CntMetaDataQuery
	/// </summary>
	[ToolboxItem(typeof(QueryToolBoxItem))]
	public class CntMetaDataQuery_TB : Query
	{
		public override Type ActualType()
		{
			return typeof(CntMetaDataQuery);
		}
	}
	#endregion
}
