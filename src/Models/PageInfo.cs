namespace Mivinia.Models
{
	/// <summary>
	/// タブ・メニューのページ（Type は "tab" か "menu"）
	/// </summary>
	public record PageInfo( string Page, string Type, bool IsShowBrightButton );
}
