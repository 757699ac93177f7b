/*
 * Strings start empty rather than null, and the bright-button flag starts false.
 */
namespace Mivinia.Models
{
	/// <summary>
	/// MenuItemAPI.htm が返すタブ・メニューの1項目
	/// </summary>
	public class Item
	{
		public string Title { get; set; } = "";
		public string Icon { get; set; } = "";
		public string File { get; set; } = "";
		public bool IsShowBrightButton { get; set; }
	}
}
