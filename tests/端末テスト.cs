/*
 * Gives every test its own member service, run as a dotnet child process on a free loopback port.
 * Each test also gets a new app data folder, reset static app state and captured console output.
 * Tests drive the app with Phone.操作 command strings and poll the screen text with 待つ. Dispose
 * kills the service, so サービスを止める makes it unreachable partway through a test. Parallel runs are
 * off because environment variables, Console.Out and the statics are process-wide.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Android.App;
using Mivinia.lib;
using Plugin.Maui.ScreenBrightness;

[assembly: CollectionBehavior( DisableTestParallelization = true )]

/// <summary>テストごとに会員サービスのスタンドインを loopback の空きポートで起こし、アプリのデータフォルダを新しくする</summary>
public abstract class 端末テスト : IDisposable
{
	protected readonly string URL;
	protected readonly StringWriter 出力 = new();
	private readonly Process サービス;

	protected 端末テスト()
	{
		// Port 0 makes the OS choose a free port; stopping the listener frees it for the service.
		var 受け口 = new TcpListener( IPAddress.Loopback, 0 );
		受け口.Start();
		var ポート = ( (IPEndPoint)受け口.LocalEndpoint ).Port;
		受け口.Stop();
		URL = $"http://127.0.0.1:{ポート}/asp/mivinia/";
		サービス = Process.Start( new ProcessStartInfo( "dotnet", $"Server.dll --urls http://127.0.0.1:{ポート}" ) { WorkingDirectory = AppContext.BaseDirectory, RedirectStandardOutput = true } )!;
		// Blocks until a TCP connect succeeds, so the service is listening before any test step
		// runs.
		待つ( () => { try { using var c = new TcpClient( "127.0.0.1", ポート ); return true; } catch( SocketException ) { return false; } } );
		Environment.SetEnvironmentVariable( "MIVINIA_SERVICE_URL", URL );
		Environment.SetEnvironmentVariable( "XDG_DATA_HOME", Directory.CreateTempSubdirectory().FullName );
		( アプリ共有データ.直前画面, アプリ共有データ.直前タブ画面, アプリ共有データ.IsSessionClear, アプリ共有データ.InitialBrightness ) = ( null, null, false, 0 );
		通信状態.機内モード = false;
		( (端末の画面)ScreenBrightness.Default ).端末の明るさ = 0.5f;
		端末.見せた例外.Clear();
		Console.SetOut( TextWriter.Synchronized( 出力 ) );
		Phone.静かな時間 = 300;
	}

	public void Dispose()
	{
		サービス.Kill();
		サービス.WaitForExit();
	}

	protected void サービスを止める() => Dispose();

	protected static string 画面 => Phone.画面();

	protected static void 操作( params string[] 行 )
	{
		foreach( var l in 行 ) Phone.操作( l );
	}

	/// <summary>何も答えない口を loopback に開き、アプリの会員サービスのアドレスをそこに向ける</summary>
	protected static TcpListener サービスの代わりに聞く()
	{
		// The port accepts connections but nothing ever reads or replies, so app requests hang
		// until the caller stops the returned listener.
		var 受け口 = new TcpListener( IPAddress.Loopback, 0 );
		受け口.Start();
		Environment.SetEnvironmentVariable( "MIVINIA_SERVICE_URL", $"http://127.0.0.1:{( (IPEndPoint)受け口.LocalEndpoint ).Port}/asp/mivinia/" );
		return 受け口;
	}

	/// <summary>条件が成り立つまで待つ（10秒まで）</summary>
	protected static void 待つ( Func<bool> 条件, string? 何を = null )
	{
		var 時計 = Stopwatch.StartNew();
		while( !条件() ) {
			if( 時計.Elapsed > TimeSpan.FromSeconds( 10 ) ) Assert.Fail( $"{何を} が来ない\n{( 端末.ウィンドウ == null ? "" : 画面 )}" );
			Thread.Sleep( 50 );
		}
	}

	protected static void 画面に出る( string 文字 ) => 待つ( () => 画面.Contains( 文字 ), 文字 );

	/// <summary>規約に同意した状態で起動し直す</summary>
	protected static void 同意済みで起動()
	{
		Phone.起動();
		保存データ.利用規約同意済み = true;
		Phone.起動();
		画面に出る( "(BeforeQrStart)" );
	}

	/// <summary>今のページのウェブビューが読む HTML</summary>
	protected static string フォーム()
	{
		var html = "";
		端末.UIで( () => html = ( (HtmlWebViewSource)Shell.Current.CurrentPage.GetVisualTreeDescendants().OfType<WebView>().First().Source ).Html );
		return html;
	}

	/// <summary>初回起動から規約に同意し、QR コードで登録して会員の画面まで</summary>
	protected void 登録する( string コード = "R0001" )
	{
		Phone.起動();
		画面に出る( "利用規約とアプリ利用規約に同意する" );
		操作( "tap 利用規約とアプリ利用規約に同意する", $"scan <SERVER>{URL}</SERVER>{コード}" );
		画面に出る( "タブ: *会員証*" );
	}
}
