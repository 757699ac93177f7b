/*
 * Holds the string fields of a response, all nullable, so members that are absent stay null.
 */
namespace Mivinia.Models
{
	/// <summary>
	/// 会員登録などの応答（JSON の名前のまま）
	/// </summary>
	public class CustomerRegist
	{
		public string? result { get; set; }
		public string? message { get; set; }
		public string? company { get; set; }
		public string? store { get; set; }
		public string? cust { get; set; }
		public string? pass { get; set; }
	}
}
