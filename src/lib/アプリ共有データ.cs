/*
 * Static properties and a title-keyed page map shared by every caller; SetWebViewPage replaces any
 * entry with the same title.
 */
using Mivinia.Models;

namespace Mivinia.lib
{
	/// <summary>
	/// 1回の起動の間だけ共有するデータ（メモリのみ）
	/// </summary>
	public static class アプリ共有データ
	{
		public static string? 直前画面 { get; set; }
		public static string? 直前タブ画面 { get; set; }
		public static bool IsSessionClear { get; set; }
		public static float InitialBrightness { get; set; }

		// タブ・メニューのタイトルごとの表示ページ
		private static readonly Dictionary<string, PageInfo> WebViewページ = new();

		public static void SetWebViewPage( string title, PageInfo page ) => WebViewページ[ title ] = page;

		/// <summary>
		/// 知らないタイトルには Page が空の PageInfo を返す
		/// </summary>
		public static PageInfo GetWebViewPage( string title ) =>
			WebViewページ.TryGetValue( title, out var page ) ? page : new PageInfo( "", "", false );

		/// <summary>
		/// "/GoTo/ページ名" のリンクから、そのページのタブに切り替える（タブのルートはメニューのFile名）
		/// </summary>
		public static void ChangeCurrentTab( string url )
		{
			// Takes the segment after /GoTo/ up to the next /, ? or #, so ".../GoTo/Coupon?x=1"
			// goes to //Coupon. Without /GoTo/, IndexOf gives -1 and the substring starts at index
			// 5.
			var ページ = url.Substring( url.IndexOf( "/GoTo/" ) + "/GoTo/".Length ).Split( '/', '?', '#' )[ 0 ];
			_ = Shell.Current.GoToAsync( "//" + ページ );
		}
	}
}
