/*
 * Tests what a registered member sees. Each test first registers through the local service with
 * 登録する, then sends taps, dialog answers, scans, pushes and links as command strings. It checks the
 * screen text, saved data, files and captured console lines, and an asterisk around a tab name
 * marks the selected tab.
 */
using System.Net.Http;
using Android.App;
using Mivinia.lib;
using Plugin.Maui.ScreenBrightness;

public class 会員の画面 : 端末テスト
{
	[Fact]
	public void アカウントがあれば起動でメニューを取り_アイコンを保存して_直前の画面を開く()
	{
		登録する();
		操作( "tap クーポン" );
		// The restart must reopen the クーポン tab tapped before it, fetch the menu again and save the
		// icon file under the fresh data folder.
		Phone.起動();
		画面に出る( "タブ: 会員証 | *クーポン* | お知らせ" );
		Assert.Contains( "タイトル: クーポン", 画面 );
		Assert.True( File.Exists( Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData ), "card.png" ) ) );
	}

	[Fact]
	public void 旧版のアカウントを移してから使い_メニューが取れなければ会員証だけ()
	{
		Phone.起動();
		var 旧 = AppInfo.Current.PackageName + ".xamarinessentials";
		foreach( var ( 項目, 値 ) in new[] { ( "URL", URL ), ( "会社コード", "C001" ), ( "店舗コード", "S01" ), ( "顧客コード", "99999999" ), ( "パスワード", "x" ) } )
			Preferences.Default.Set( 項目, 値, 旧 );
		Phone.起動();
		Assert.Equal( "99999999", 保存データ.顧客コード );
		Assert.False( Preferences.Default.ContainsKey( "顧客コード", 旧 ) );
		// Customer 99999999 is not on the service, so the menu request fails and only the card tab
		// remains, with no menu line.
		画面に出る( "タブ: *会員証*" );
		Assert.DoesNotContain( "メニュー:", 画面 );
	}

	[Fact]
	public void ページはアカウントを送り_明るさボタンは頼まれたページだけ_タブの外は閉じるボタンで戻る()
	{
		登録する();
		var html = フォーム();
		Assert.Contains( $"action = '{URL}CustomerId.htm'", html );
		Assert.Contains( $"name = 'CUST' value = '{保存データ.顧客コード}'", html );
		Assert.Contains( $"name = 'PASS' value = '{保存データ.パスワード}'", html );
		Assert.Contains( "[1]", 画面 );
		操作( "tap クーポン" );
		Assert.DoesNotContain( "[1]", 画面 );
		操作( "tap 店舗情報" );
		画面に出る( "[×]" );
		Assert.DoesNotContain( "*クーポン*", 画面 );
		操作( "tap ×" );
		画面に出る( "タブ: 会員証 | *クーポン* | お知らせ" );
	}

	[Fact]
	public void 明るさボタンは最大にし_次で端末に返し_はじめから最大ならトースト()
	{
		登録する();
		var 画面の明るさ = (端末の画面)ScreenBrightness.Default;
		// The first tap sets full brightness 1 and the second hands control back to the device, so
		// 0.5 is read. With the device already at 1, the tap only shows a toast.
		操作( "tap 1" );
		Assert.Equal( 1f, 画面の明るさ.Brightness );
		操作( "tap 1" );
		Assert.Equal( 0.5f, 画面の明るさ.Brightness );
		画面の明るさ.端末の明るさ = 1f;
		操作( "tap 1" );
		Assert.Contains( "[トースト] 画面の明るさはすでに最大です", 出力.ToString() );
	}

	[Fact]
	public void 通知をタップすると_ログアウトして登録し直した後でも_対応するタブに移る()
	{
		登録する();
		// The two OKs answer the logout confirm and the logged-out alert. Registering again needs
		// R0002 because the service rejects a code already used.
		操作( "tap ログアウト", "answer OK", "answer OK", $"scan <SERVER>{URL}</SERVER>R0002" );
		画面に出る( "タブ: *会員証*" );
		端末.見せた例外.Clear();
		操作( "push unknown" );
		Assert.Empty( 端末.見せた例外 );
		操作( "push coupon" );
		画面に出る( "タブ: 会員証 | *クーポン* | お知らせ" );
		Assert.Null( 保存データ.プッシュ通知内容 );
	}

	[Fact]
	public void ウェブページのリンクを電話_タブ_ウェブビュー_外のアプリ_ストアに振り分ける()
	{
		登録する();
		var 外 = URL.Replace( "127.0.0.1", "localhost" );
		// Expected routes: tel goes to the dialer, GoTo/Message goes to the お知らせ tab, and the
		// other host with showWebView=true stays in the app. Every other outside link, including
		// the PDF under api_store, goes to an external app.
		操作( "link tel:03-1234-5678", $"link {URL}GoTo/Message?from=top", $"link {外}x?showWebView=true", "link https://shop.example/", $"link {URL}api_store/menu.pdf" );
		var 出た = 出力.ToString();
		Assert.Contains( "[電話] 03-1234-5678", 出た );
		Assert.Contains( "*お知らせ*", 画面 );
		Assert.DoesNotContain( $"[外部アプリ] {外}", 出た );
		Assert.Contains( "[外部アプリ] https://shop.example/", 出た );
		Assert.Contains( $"[外部アプリ] {URL}api_store/menu.pdf", 出た );
	}

	[Fact]
	public void HOMEで会員証のタブに戻る()
	{
		登録する();
		操作( "tap クーポン", "tap HOME" );
		画面に出る( "タブ: *会員証* | クーポン | お知らせ" );
	}

	[Fact]
	public void ログアウトはOKでアカウントだけを忘れ_次のページでセッションを消す()
	{
		登録する();
		操作( "tap ログアウト", "answer キャンセル" );
		Assert.True( 保存データ.Hasアカウント情報() );
		操作( "tap ログアウト", "answer OK" );
		画面に出る( "アラート:  ログアウトしました" );
		Assert.Contains( "(BeforeQrStart)", 画面 );
		Assert.False( 保存データ.Hasアカウント情報() );
		Assert.Equal( URL, 保存データ.URL );
		// Only the first page after registering again sends IsSessionClear True; the next page
		// sends False.
		操作( "answer OK", $"scan <SERVER>{URL}</SERVER>R0002" );
		画面に出る( "タブ: *会員証*" );
		Assert.Contains( "name = 'IsSessionClear' value = 'True'", フォーム() );
		操作( "tap クーポン" );
		Assert.Contains( "name = 'IsSessionClear' value = 'False'", フォーム() );
	}

	[Fact]
	public void 利用停止はOKで会員を消してログアウトする()
	{
		登録する();
		操作( "tap 利用停止", "answer OK" );
		画面に出る( "アカウントを削除しました" );
		Assert.False( 保存データ.Hasアカウント情報() );
	}

	[Fact]
	public async Task 利用停止が断られるか通信できなければアカウントを残す()
	{
		登録する();
		using var 別の端末 = new HttpClient();
		// Stopping the member from a second client makes the app's own stop request get the
		// service's ERROR message.
		await 別の端末.PostAsync( URL + "CustomerStopAPI.htm", new FormUrlEncodedContent( new Dictionary<string, string> {
			{ "COMPANY", 保存データ.会社コード! }, { "STORE", 保存データ.店舗コード! }, { "CUST", 保存データ.顧客コード! } } ) );
		操作( "tap 利用停止", "answer OK" );
		画面に出る( "会員が見つかりません。" );
		操作( "answer OK" );
		サービスを止める();
		操作( "tap 利用停止", "answer OK" );
		画面に出る( "通信エラーが発生しました" );
		Assert.True( 保存データ.Hasアカウント情報() );
	}
}
