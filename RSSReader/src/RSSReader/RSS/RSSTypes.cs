/*
 * Picks the item field to sort on and the direction, ascending (0) or descending (1).
 */
using System.Xml.Schema;
using System.Xml.Serialization;
using RSSReader.RSS;
namespace RSSReader.RSS
{
	public enum ItemSortField : int
	{
		Title,
		Date,
		Creator,
		Subject,
		MarkedAsRead
	}
	public enum ItemSortOrder : int
	{
		Ascending,
		Descending
	}
}
