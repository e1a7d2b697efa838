using System.Data.Common;

using Nolics.ORMapper.Base;

namespace Telerik.Cms.Engine.Data
{
    /// <summary>
    /// Class that is used to query <c>ChunkInfo</c> objects from database.
    /// </summary>
    /// <seealso cref="ChunkInfo" />
    internal class ChunkInfoQuery : Query<ChunkInfo>
    {
    }
}
