/*
 * Drives the app from a console the way a person uses a phone: it starts the app on the host
 * device 端末, prints the current Shell screen as text and performs one-line actions. Reads and
 * actions on UI objects run on the host's UI thread through UIで. After each start or action, the
 * caller waits until that thread has been idle for 静かな時間 milliseconds. Listing and tapping share
 * ボタン一覧 and 見える, so the bracket numbers shown on screen are the ones tap accepts, and hidden views
 * are neither listed nor pressed.
 */
using System.Text;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using BarcodeScanning;

/// <summary>電話の画面と、人がする操作</summary>
public static class Phone
{
	/// <summary>UI スレッドがこれだけ静かになったら画面を読む（規約の「同意する」は1秒後に出る）</summary>
	public static int 静かな時間 = 1200;

	public static void 起動()
	{
		端末.起動( typeof( Mivinia.MainApplication ).Assembly );
		端末.落ち着くまで待つ( 静かな時間 );
	}

	/// <summary>
	/// Assumes the window holds a Shell: any other page type throws InvalidCastException here, and
	/// a missing window or page fails with a null reference here or at first use.
	/// </summary>
	private static Shell 今のShell => (Shell)端末.ウィンドウ!.Page!;

	private static T UIで<T>( Func<T> 読む )
	{
		// The lambda sets this on the UI thread, and 端末.UIで blocks until it has run. When called
		// off that thread, a throwing 読む is printed by the host and default comes back, which in
		// 操作 means no message.
		T 値 = default!;
		端末.UIで( () => 値 = 読む() );
		return 値;
	}

	/// <summary>今の画面: ルート、ページ、その文字とボタン、タブとメニュー、アラート、ウェブビューのフォームの送信先</summary>
	public static string 画面() => UIで( () =>
	{
		var shell = 今のShell;
		var page = shell.CurrentPage;
		var 書く = new StringBuilder( $"== {shell.CurrentState?.Location} ({page?.GetType().Name})\n" );
		if( page == null || Shell.GetNavBarIsVisible( page ) )
			foreach( var label in 見える<Label>( ( page == null ? null : Shell.GetTitleView( page ) ) ?? Shell.GetTitleView( shell ) ) ) 書く.Append( $"  タイトル: {label.Text}\n" );
		foreach( var view in 見える<View>( page ) ) {
			switch( view ) {
				case Label label when ( label.Text ?? label.FormattedText?.ToString() ) is string 文字:
					書く.Append( $"  {文字.ReplaceLineEndings( " " )}\n" );
					break;
				case WebView { Source: HtmlWebViewSource html }:
					// Matches only the exact spacing and single quotes of "<form action = '…'".
					// Otherwise tags and whitespace runs become spaces, so "<p>a\n b</p>" prints
					// "a b".
					var 送信先 = Regex.Match( html.Html ?? "", "<form action = '([^']*)'" );
					書く.Append( 送信先.Success ? $"  ウェブ: {送信先.Groups[ 1 ].Value} に POST\n" : $"  ウェブ: {Regex.Replace( html.Html ?? "", "<[^>]*>|\\s+", " " ).Trim()}\n" );
					break;
			}
		}
		var ボタン = ボタン一覧( shell );
		// Buttons with text show that text; image buttons and empty-text buttons show their
		// 1-based position, so [ImageButton, OK] is listed as [1] and [OK].
		for( int i = 0; i < ボタン.Count; i++ ) 書く.Append( $"  [{( ボタン[ i ] is Button { Text.Length: > 0 } b ? b.Text : i + 1 )}]\n" );
		var タブ = shell.Items.OfType<TabBar>().SelectMany( t => t.Items ).ToList();
		if( タブ.Count > 0 && ( page == null || Shell.GetTabBarIsVisible( page ) ) ) 書く.Append( "  タブ: " + string.Join( " | ", タブ.Select( t => t == shell.CurrentItem?.CurrentItem ? $"*{t.Title}*" : t.Title ) ) + "\n" );
		var メニュー = メニュー一覧( shell );
		if( メニュー.Count > 0 ) 書く.Append( "  メニュー: " + string.Join( " | ", メニュー.Select( m => m.Title ) ) + "\n" );
		if( 端末.表示中のアラート is { } a ) 書く.Append( $"  アラート: {端末.アラートの文字( a )}\n" );
		return 書く.ToString().TrimEnd();
	} );

	/// <summary>1行の操作をして、UI が落ち着くまで待つ</summary>
	public static void 操作( string 行 )
	{
		var 語 = 行.Split( ' ', 2 );
		var ( 動作, 対象 ) = ( 語[ 0 ], 語.ElementAtOrDefault( 1 ) ?? "" );
		var 結果 = 動作 switch {
			"tap" => UIで( () => タップ( 対象 ) ),
			"scan" => UIで( () => 読み取り( 対象 ) ),
			"push" => 通知( 対象 ),
			"link" => UIで( () => リンク( 対象 ) ),
			"answer" => 端末.答える( 対象 ) ? null : $"「{対象}」のボタンがあるアラートはない",
			_ => "操作は tap / scan / push / link / answer",
		};
		if( 結果 != null ) Console.WriteLine( $"  ({結果})" );
		端末.落ち着くまで待つ( 静かな時間 );
	}

	private static string? タップ( string 文字 )
	{
		var shell = 今のShell;
		var ボタン = ボタン一覧( shell );
		// A number from 1 to the button count picks by position before any text match, so "tap 1"
		// presses the first listed button even if another button is labelled 1.
		var 押す = int.TryParse( 文字, out var 番号 ) && 番号 >= 1 && 番号 <= ボタン.Count ? ボタン[ 番号 - 1 ]
			: ボタン.FirstOrDefault( b => b is Button { Text: var t } && t == 文字 );
		if( 押す != null ) {
			( (IButtonController)押す ).SendClicked();
			return null;
		}
		// Tabs and then flyout items are tried only when no button matched, so a tab titled like a
		// button is never reached by tap.
		if( shell.Items.OfType<TabBar>().SelectMany( t => t.Items.Select( s => ( t, s ) ) ).FirstOrDefault( x => x.s.Title == 文字 ) is ( TabBar tabBar, ShellSection タブ ) ) {
			// タブバーのレンダラーと同じく、タブを提案して移る
			shell.CurrentItem = tabBar;
			( (IShellItemController)tabBar ).ProposeSection( タブ, true );
			return null;
		}
		if( メニュー一覧( shell ).FirstOrDefault( m => m.Title == 文字 ) is BaseShellItem 項目 ) {
			( (IShellController)shell ).OnFlyoutItemSelected( 項目 );
			return null;
		}
		return $"「{文字}」はこの画面にない";
	}

	private static string? 読み取り( string 文字 )
	{
		// この端末はカメラの許可に答えられないので、許可されたときアプリが開くページ（QRreader）をここで開く
		if( 今のShell.CurrentPage.FindByName( "cameraView" ) is not CameraView ) {
			_ = 今のShell.GoToAsync( "QRreader" );
			端末.落ち着くまで待つ( 0 );
		}
		return 今のShell.CurrentPage.FindByName( "cameraView" ) is CameraView カメラ && カメラ.Detect( 文字 ) ? null : "カメラが動いていない";
	}

	private static string? 通知( string action )
	{
		端末.新しいIntent( new Intent().PutExtra( "action", action ) );
		return null;
	}

	private static string? リンク( string url )
	{
		var webView = 見える<WebView>( 今のShell.CurrentPage ).FirstOrDefault();
		if( webView?.Handler?.PlatformView is not Android.Webkit.WebView 表示 ) return "ウェブビューがない";
		表示.FollowLink( url );
		return null;
	}

	private static List<View> ボタン一覧( Shell shell ) =>
		見える<View>( ( shell.CurrentPage == null ? null : Shell.GetTitleView( shell.CurrentPage ) ) ?? Shell.GetTitleView( shell ) ).Concat( 見える<View>( shell.CurrentPage ) )
			.Where( v => v is Button or ImageButton ).ToList();

	private static List<BaseShellItem> メニュー一覧( Shell shell ) => shell.FlyoutBehavior == FlyoutBehavior.Disabled ? new()
		: ( (IShellController)shell ).GenerateFlyoutGrouping().SelectMany( g => g ).OfType<BaseShellItem>().Where( m => !string.IsNullOrEmpty( m.Title ) ).ToList();

	private static IEnumerable<T> 見える<T>( Element? 親 ) => 親 is not IVisualTreeElement 木 ? []
		: new[] { 木 }.Concat( 木.GetVisualTreeDescendants() ).OfType<T>().Where( v => v is not VisualElement e || 全部見える( e ) );

	/// <summary>
	/// A view counts as visible only if it and each VisualElement ancestor have IsVisible set; the
	/// walk stops at the first parent that is not a VisualElement.
	/// </summary>
	private static bool 全部見える( VisualElement e ) => e.IsVisible && ( e.Parent is not VisualElement 親 || 全部見える( 親 ) );
}
