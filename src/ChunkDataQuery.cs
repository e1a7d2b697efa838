using System.Data.Common;

using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// Class that is used to query <c>ChunkData</c> objects from database.
	/// </summary>
	/// <seealso cref="ChunkData" />
	class ChunkDataQuery : Query<ChunkData>
	{
	}
}
