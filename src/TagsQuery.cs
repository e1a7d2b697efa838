/*
 * Gives Tag objects a query type built on the mapper's generic Query.
 */
using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data
{
	public class TagsQuery : Query<Tag>
	{
		public TagsQuery() {}
	}
}
