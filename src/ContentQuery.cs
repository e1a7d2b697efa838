using System.Data.Common;

using Nolics.ORMapper.Base;
using Telerik.Cms.Engine.Data;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// Class that is used to query <c>CmsContentBase</c> objects from database.
	/// </summary>
	/// <seealso cref="CmsContentBase" />
	public class ContentQuery : Query<CmsContentBase>
	{
	}
}
