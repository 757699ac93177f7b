namespace Mivinia.Models
{
	/// <summary>
	/// MenuItemAPI.htm の応答 {"Tab":[…],"Menu":[…]}
	/// </summary>
	public class ItemList
	{
		public List<Item>? Tab { get; set; }
		public List<Item>? Menu { get; set; }
	}
}
