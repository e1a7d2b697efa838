/*
 * Query over ReadComment records that adds nothing to the base Query type.
 */
using Nolics.ORMapper.Base;
using Nolics.ORMapper.Base.Attribs;
using Telerik.Cms.Engine;

namespace Telerik.Cms.Engine.Data
{
	public class ReadCommentsQuery : Query<ReadComment>
	{
		public ReadCommentsQuery()
		{ }               
	}
}
