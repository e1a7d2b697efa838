using Telerik.Cms.Engine.Data;

namespace Telerik.Cms.Engine
{
    /// <summary>
    /// The body of a language version: text, binary data or chunked data, with the version it belongs to.
    /// </summary>
    public interface IContentType
    {
        object Content { get; set; }
        ContentVersion Parent { get; set; }
    }
}
