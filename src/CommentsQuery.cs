namespace Telerik.Cms.Engine.Data
{
	/// <summary>
	/// Represents a query for a set of Comment objects.
	/// </summary>
	public class CommentsQuery : Nolics.ORMapper.Base.Query<Comment>, IReverseConditionPriority
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CommentsQuery"/> class.
		/// </summary>
		public CommentsQuery()
		{
			
		}
	}
}
