/*
 * Tests start-up and registration. These cover which first page the app picks from the service's
 * answer and the saved agreement, that a silent service never blocks start-up, and the
 * MainActivity settings. They also cover the QR reader page and how each registration outcome is
 * reported.
 */
using System.Reflection;
using Android.App;
using Android.Content.PM;
using BarcodeScanning;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;
using Mivinia.lib;

public class 起動と登録 : 端末テスト
{
	[Fact]
	public void 初回起動はサービスの答えと規約の同意で最初の画面を選ぶ()
	{
		Phone.起動();
		画面に出る( "(Policy)" );
		// Once the terms are agreed, a start with the service stopped must land on the error page
		// with the busy message.
		同意済みで起動();
		サービスを止める();
		Phone.起動();
		画面に出る( "(ErrorPage)" );
		Assert.Contains( "ただいまサーバーが混み合っております。", 画面 );
		// 答えの来ない回線でも起動は待たされず、接続が切れてからエラーページに移る
		var 答えない = サービスの代わりに聞く();
		// Start-up runs on a worker thread and must finish while the silent listener still holds
		// the request open.
		var 起動 = Task.Run( Phone.起動 );
		待つ( () => 起動.IsCompleted, "起動の終わり" );
		答えない.Stop();
		画面に出る( "(ErrorPage)" );
	}

	[Fact]
	public void MainActivityの起動で画面の向きと入力の調整を決める()
	{
		Phone.起動();
		Assert.Equal( ScreenOrientation.FullUser, 端末.アクティビティ!.RequestedOrientation );
		Assert.Equal( WindowSoftInputModeAdjust.Resize, Microsoft.Maui.Controls.Application.Current!.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().GetWindowSoftInputModeAdjust() );
	}

	[Fact]
	public void 規約を見せ_同意を保存してQR開始に進む()
	{
		Phone.起動();
		画面に出る( "会員サービスの利用規約です。" );
		画面に出る( "[利用規約とアプリ利用規約に同意する]" );
		操作( "tap 利用規約とアプリ利用規約に同意する" );
		画面に出る( "(BeforeQrStart)" );
		Assert.True( 保存データ.利用規約同意済み );
		// 規約のページの答えが来ないあいだも UI は止まらずに規約の画面を出す
		var 一度だけ答える = サービスの代わりに聞く();
		_ = Task.Run( () => {
			using var 接続 = 一度だけ答える.AcceptTcpClient();
			接続.GetStream().Read( new byte[ 4096 ] );
			// Replies once with a minimal HTTP 200 after one read; Connection: close keeps the
			// client from reusing the socket.
			接続.GetStream().Write( "HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: 2\r\n\r\nok"u8 );
		} );
		保存データ.利用規約同意済み = false;
		var 時計 = System.Diagnostics.Stopwatch.StartNew();
		Phone.起動();
		画面に出る( "(Policy)" );
		Assert.True( 時計.Elapsed < TimeSpan.FromSeconds( 10 ) );
		一度だけ答える.Stop();
	}

	[Fact]
	public void QR開始のカメラの許可はこの端末では答えられず画面はそのまま()
	{
		同意済みで起動();
		操作( "tap QRコード読み取り" );
		Assert.Contains( "[許可]", 出力.ToString() );
		Assert.Contains( "(BeforeQrStart)", 画面 );
	}

	[Fact]
	public void QRコードを読むと枠を描き_SERVERのないコードはURLを残さず_離れるとカメラを切る()
	{
		同意済みで起動();
		保存データ.URL = URL;
		// Navigates straight to the QRreader route on the UI thread.
		端末.UIで( () => _ = Shell.Current.GoToAsync( "QRreader" ) );
		画面に出る( "タイトル: QRコード読み取り" );
		var page = Shell.Current.CurrentPage;
		var カメラ = (CameraView)page.FindByName( "cameraView" );
		操作( "tap 1" );
		Assert.True( カメラ.TorchOn );
		操作( "scan R0001" );
		// Reads the page's private _drawable and its barcodeResults set by reflection; renaming
		// either field breaks this test.
		var 枠 = typeof( Mivinia.Views.QRreader ).GetField( "_drawable", BindingFlags.NonPublic | BindingFlags.Instance )!.GetValue( page )!;
		Assert.Single( (IReadOnlySet<BarcodeResult>)枠.GetType().GetField( "barcodeResults" )!.GetValue( 枠 )! );
		Assert.Null( 保存データ.URL );
		Assert.False( カメラ.CameraEnabled );
		画面に出る( "通信エラーが発生しました" );
	}

	[Fact]
	public void 登録に成功するとアカウントを保存して会員のShellに替わる()
	{
		登録する();
		Assert.True( 保存データ.Hasアカウント情報() );
		Assert.Equal( ( "C001", "S01", URL ), ( 保存データ.会社コード, 保存データ.店舗コード, 保存データ.URL ) );
		Assert.Contains( "メニュー: HOME | 店舗情報 | 利用停止 | ログアウト", 画面 );
	}

	[Fact]
	public void 登録できなければそれぞれの知らせを出してQR開始に戻る()
	{
		同意済みで起動();
		// For " ", the service trims the text after </SERVER> to empty and answers INVALID, which
		// the app reports as 登録できませんでした. X999 gets the service's own message, and R0001 is tried
		// after the service is stopped.
		foreach( var ( コード, 知らせ ) in new[] { ( "X999", "このQRコードは登録に使えません。" ), ( " ", "登録できませんでした。" ), ( "R0001", "通信エラーが発生しました" ) } ) {
			if( コード == "R0001" ) サービスを止める();
			操作( $"scan <SERVER>{URL}</SERVER>{コード}" );
			画面に出る( 知らせ );
			操作( "answer OK" );
			画面に出る( "(BeforeQrStart)" );
		}
		Assert.False( 保存データ.Hasアカウント情報() );
	}

	[Fact]
	public void エラーページは通信がなければそう言い_更新でShellを作り直す()
	{
		サービスを止める();
		通信状態.機内モード = true;
		Phone.起動();
		画面に出る( "インターネットに接続されていません。" );
		通信状態.機内モード = false;
		var 前 = 端末.ウィンドウ!.Page;
		操作( "tap 更新 " );
		待つ( () => 端末.ウィンドウ.Page != 前, "新しい Shell" );
		Assert.Empty( 端末.見せた例外 );
	}
}
