// スタンドイン: MAUI の Android プラットフォームの実行時の部分（描画はしない）。
// Android がするように Application を作ってメインのアクティビティを起動し、UI スレッドをひとつ回し、
// Essentials の実装（AppInfo, DeviceInfo, Connectivity, Preferences, Launcher, PhoneDialer, Browser）を内部の
// SetCurrent/SetDefault に入れる。ウィンドウのハンドラは Shell とルートが求めるページを作り、ページと WebView に
// 先にハンドラを付ける。アラートはこのホストの画面（標準出力）に出し、ホストが答える。
using System.Collections.Concurrent;
using System.Globalization;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.Json;
using System.Xml.Linq;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;

namespace Microsoft.Maui
{
	public abstract class MauiApplication : Android.App.Application, IPlatformApplication
	{
		/// <summary>
		/// Handle and ownership are ignored here, whereas MAUI passes them to the Java-backed base
		/// class.
		/// </summary>
		protected MauiApplication( IntPtr handle, JniHandleOwnership ownership ) { }

		public static MauiApplication Current { get; private set; } = null!;
		public IServiceProvider Services { get; private set; } = null!;
		public IApplication Application { get; private set; } = null!;

		protected abstract MauiApp CreateMauiApp();

		public override void OnCreate()
		{
			Current = this;
			Android.App.端末.Essentialsを用意する( GetType().Assembly );
			var mauiApp = CreateMauiApp();
			Services = mauiApp.Services;
			IPlatformApplication.Current = this;
			Application = Services.GetRequiredService<IApplication>();
			base.OnCreate();
		}
	}

	public class MauiAppCompatActivity : Android.App.Activity
	{
		protected override void OnCreate( Bundle? savedInstanceState )
		{
			var app = MauiApplication.Current;
			Android.App.端末.ウィンドウを開く( (Window)app.Application.CreateWindow( null! ), app.Services );
		}
	}
}

namespace Microsoft.Maui.Controls.Platform.Compatibility
{
	/// <summary>Shell のハンドラ。描画はせず、Shell にハンドラがある状態（アラートに要る）を作るだけ</summary>
	public class ShellRenderer : Android.App.端末.描かないハンドラ { }
}

namespace Android.App
{
	/// <summary>このホストの端末: UI スレッド、アプリの起動、Intent、アラート</summary>
	public static class 端末
	{
		private static readonly BlockingCollection<Action> 待ち行列 = new();
		private static readonly Thread UIスレッド = new( ループ ) { IsBackground = true, Name = "UI" };
		private static readonly UI文脈 文脈 = new();
		private static long 最後の仕事 = Environment.TickCount64;
		public static Activity? アクティビティ { get; private set; }

		public static Window? ウィンドウ { get; private set; }
		public static AlertArguments? 表示中のアラート { get; private set; }
		private static TaskCompletionSource<bool>? アラートの答え;
		public static List<Exception> 見せた例外 { get; } = new();

		static 端末() => UIスレッド.Start();

		private sealed class UI文脈 : SynchronizationContext
		{
			public override void Post( SendOrPostCallback d, object? state ) => 待ち行列.Add( () => d( state ) );
			public override void Send( SendOrPostCallback d, object? state ) => UIで( () => d( state ) );
		}

		private static void ループ()
		{
			SynchronizationContext.SetSynchronizationContext( 文脈 );
			foreach( var 仕事 in 待ち行列.GetConsumingEnumerable() ) {
				try { 仕事(); } catch( Exception e ) { 例外を見せる( e ); }
				Interlocked.Exchange( ref 最後の仕事, Environment.TickCount64 );
			}
		}

		private static void 例外を見せる( Exception e )
		{
			見せた例外.Add( e );
			if( e.GetType().Name == "NotImplementedInReferenceAssemblyException" && e.StackTrace?.Contains( "Permissions" ) == true )
				Console.WriteLine( "[許可] この端末はカメラなどの許可の問い合わせに答えられない（Permissions にスタンドインの口がない）" );
			else Console.WriteLine( $"[例外] {e.GetType().Name}: {e.Message}" );
		}

		/// <summary>UI スレッドで実行して終わるまで待つ。投げた例外は画面に出る</summary>
		public static void UIで( Action 仕事 )
		{
			if( Thread.CurrentThread == UIスレッド ) { 仕事(); return; }
			using var 終わり = new ManualResetEventSlim();
			待ち行列.Add( () => { try { 仕事(); } finally { 終わり.Set(); } } );
			終わり.Wait();
		}

		/// <summary>UI スレッドが 静かな時間 のあいだ何もしなくなるまで待つ</summary>
		public static void 落ち着くまで待つ( int 静かな時間 )
		{
			while( 待ち行列.Count > 0 || Environment.TickCount64 - Interlocked.Read( ref 最後の仕事 ) < 静かな時間 ) Thread.Sleep( 50 );
		}

		/// <summary>Android と同じく、[Application] のクラスを作り、MainLauncher のアクティビティを起動する</summary>
		public static void 起動( Assembly アプリ, Intent? intent = null ) => UIで( () =>
		{
			表示中のアラート = null;
			var 種類 = アプリ.GetTypes();
			var application = (Application)Activator.CreateInstance( 種類.Single( t => t.IsDefined( typeof( ApplicationAttribute ) ) ), IntPtr.Zero, JniHandleOwnership.DoNotTransfer )!;
			application.OnCreate();
			アクティビティ = (Activity)Activator.CreateInstance( 種類.Single( t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true ) )!;
			アクティビティ.Intent = intent ?? new Intent();
			アクティビティ.作る();
		} );

		/// <summary>通知をタップしたときのように、起動中のアクティビティに新しい Intent を届ける</summary>
		public static void 新しいIntent( Intent intent ) => UIで( () => アクティビティ!.新しいIntent( intent ) );

		/// <summary>表示中のアラートのボタンを押す</summary>
		public static bool 答える( string ボタン )
		{
			var アラート = 表示中のアラート;
			if( アラート == null || ( ボタン != アラート.Accept && ボタン != アラート.Cancel ) ) return false;
			表示中のアラート = null;
			UIで( () => アラートの答え!.SetResult( ボタン == アラート.Accept ) );
			return true;
		}

		private static Task<bool> アラートを出す( Page page, AlertArguments アラート )
		{
			表示中のアラート = アラート;
			アラートの答え = new();
			Console.WriteLine( $"[アラート] {アラートの文字( アラート )}" );
			return アラートの答え.Task;
		}

		/// <summary>アラートの題、本文、ボタン（[OK][キャンセル]）を1行で</summary>
		public static string アラートの文字( AlertArguments アラート ) =>
			$"{アラート.Title} {アラート.Message?.ReplaceLineEndings( " " )} " + string.Concat( new[] { アラート.Accept, アラート.Cancel }.OfType<string>().Select( b => $"[{b}]" ) );

		internal static void Essentialsを用意する( Assembly アプリ )
		{
			using var 読み込み = アプリ.GetManifestResourceStream( "AndroidManifest.xml" )!;
			var アプリ情報 = new アプリ情報( XDocument.Load( 読み込み ).Root! );
			var 外 = new 端末の外();
			既定にする( typeof( AppInfo ), "SetCurrent", アプリ情報 );
			既定にする( typeof( DeviceInfo ), "SetCurrent", new 端末情報() );
			既定にする( typeof( Connectivity ), "SetCurrent", new 通信状態() );
			既定にする( typeof( Preferences ), "SetDefault", new 設定ファイル( アプリ情報.PackageName ) );
			既定にする( typeof( Launcher ), "SetDefault", 外 );
			既定にする( typeof( PhoneDialer ), "SetDefault", 外 );
			既定にする( typeof( Browser ), "SetDefault", 外 );
			DispatcherProvider.SetCurrent( new UIディスパッチャ() );
			DependencyService.RegisterSingleton<IFontNamedSizeService>( new 文字の大きさ() );
		}

		private static void 既定にする( Type 種類, string メソッド, object 実装 ) =>
			種類.GetMethod( メソッド, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public )!.Invoke( null, [ 実装 ] );

		internal static void ウィンドウを開く( Window window, IServiceProvider services )
		{
			ウィンドウ = window;
			var ハンドラ = new ウィンドウのハンドラ();
			var サービス = new 端末のサービス( services );
			ハンドラ.SetMauiContext( サービス.文脈 = new MauiContext( サービス ) );
			window.Handler = ハンドラ;
			window.PropertyChanged += ( s, e ) => { if( e.PropertyName == nameof( Window.Page ) ) ページを出す( window ); };
			ページを出す( window );
		}

		/// <summary>MainPage が替わったとき: Shell にハンドラを付け、ナビゲーションのたびに今の ShellContent を実体化する</summary>
		private static void ページを出す( Window window )
		{
			if( window.Page is not Shell shell ) return;
			if( shell.Handler == null ) {
				var 文脈 = window.Handler!.MauiContext!;
				ハンドラを付ける( shell, 文脈.Handlers.GetHandler( typeof( Shell ) )!, 文脈 );
				// MAUI は今の ShellContent のページができるまで Navigated を出さないので、状態が変わったら実体化する
				shell.PropertyChanged += ( s, e ) => { if( e.PropertyName == nameof( Shell.CurrentState ) ) 今のページを実体化する( shell ); };
			}
			今のページを実体化する( shell );
		}

		private static void 今のページを実体化する( Shell shell )
		{
			if( shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content ) content.GetOrCreateContent();
			if( shell.CurrentPage is Page page && page.Handler == null ) ハンドラを付ける( page, shell.Handler!.MauiContext! );
		}

		/// <summary>電話のレンダラーのように、ページとその WebView にハンドラを付ける（WebView のプラットフォームビューは Android.Webkit.WebView）</summary>
		private static Page ハンドラを付ける( Page page, IMauiContext 文脈 )
		{
			ハンドラを付ける( page, new 描かないハンドラ(), 文脈 );
			foreach( var webView in page.GetVisualTreeDescendants().OfType<WebView>() ) ハンドラを付ける( webView, new WebViewのハンドラ(), 文脈 );
			return page;
		}

		private static void ハンドラを付ける( Element 要素, IElementHandler ハンドラ, IMauiContext 文脈 )
		{
			if( 要素.Handler != null ) return;
			ハンドラ.SetMauiContext( 文脈 );
			要素.Handler = ハンドラ;
		}

		/// <summary>ページと Shell のハンドラ。描画はしないが、ハンドラがあることでアラートが出せる</summary>
		public class 描かないハンドラ() : ViewHandler<IView, object>( new PropertyMapper<IView, IViewHandler>() )
		{
			protected override object CreatePlatformView() => new();
		}

		private sealed class ウィンドウのハンドラ() : ElementHandler<IWindow, object>( new PropertyMapper<IWindow, IElementHandler>() )
		{
			protected override object CreatePlatformElement() => new();
		}

		private sealed class WebViewのハンドラ() : ViewHandler<IWebView, Android.Webkit.WebView>( new PropertyMapper<IWebView, IViewHandler>() )
		{
			protected override Android.Webkit.WebView CreatePlatformView() => new();
		}

		private sealed class 端末のサービス( IServiceProvider アプリ ) : IServiceProvider, IKeyedServiceProvider
		{
			public IMauiContext? 文脈 { get; set; }

			public object? GetService( Type 種類 ) => typeof( Page ).IsAssignableFrom( 種類 )
				? ハンドラを付ける( (Page)ActivatorUtilities.CreateInstance( アプリ, 種類 ), 文脈! )
				: アプリ.GetService( 種類 );

			public object? GetKeyedService( Type 種類, object? key ) => key as string == "Microsoft.Maui.Controls.DisplayAlert"
				? new Func<Page, AlertArguments, Task<bool>>( アラートを出す )
				: ( アプリ as IKeyedServiceProvider )?.GetKeyedService( 種類, key );

			public object GetRequiredKeyedService( Type 種類, object? key ) =>
				GetKeyedService( 種類, key ) ?? throw new InvalidOperationException( $"{種類} ({key}) がない" );
		}

		private sealed class UIディスパッチャ : IDispatcher, IDispatcherProvider
		{
			public bool IsDispatchRequired => Thread.CurrentThread != UIスレッド;
			public bool Dispatch( Action action ) { 文脈.Post( _ => action(), null ); return true; }
			public bool DispatchDelayed( TimeSpan delay, Action action ) { Task.Delay( delay ).ContinueWith( _ => Dispatch( action ) ); return true; }
			/// <summary>
			/// Gives no timer, unlike MAUI on Android, whose dispatcher returns a working timer, so
			/// code that needs a timer fails with this exception.
			/// </summary>
			public IDispatcherTimer CreateTimer() => throw new NotSupportedException( "この端末にタイマーはない" );
			public IDispatcher? GetForCurrentThread() => IsDispatchRequired ? null : this;
		}

		private sealed class 文字の大きさ : IFontNamedSizeService
		{
			// Android の既定の大きさ
			public double GetNamedSize( NamedSize size, Type targetElementType, bool useOldSizes ) => size switch {
				NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Medium => 17, NamedSize.Large => 22,
				NamedSize.Body => 16, NamedSize.Header => 96, NamedSize.Title => 24, NamedSize.Subtitle => 16, NamedSize.Caption => 12,
				_ => 14,
			};
		}

		/// <summary>AndroidManifest.xml が宣言するパッケージ名とバージョン</summary>
		private sealed class アプリ情報( XElement manifest ) : IAppInfo
		{
			private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";

			public string PackageName => (string)manifest.Attribute( "package" )!;
			public string Name => (string?)manifest.Element( "application" )?.Attribute( android + "label" ) ?? PackageName;
			public string VersionString => (string)manifest.Attribute( android + "versionName" )!;
			public Version Version => Version.Parse( VersionString );
			public string BuildString => (string)manifest.Attribute( android + "versionCode" )!;
			/// <summary>
			/// Only prints, whereas MAUI opens the app's system settings screen.
			/// </summary>
			public void ShowSettingsUI() => Console.WriteLine( $"[設定] {PackageName} のアプリ設定を開く" );
			/// <summary>
			/// Theme and layout direction are fixed, where MAUI reads the system night mode and the
			/// layout direction of the configuration.
			/// </summary>
			public AppTheme RequestedTheme => AppTheme.Light;
			public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;
			public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;
		}

		private sealed class 端末情報 : IDeviceInfo
		{
			/// <summary>
			/// Model, manufacturer and OS version are fixed values and the name comes from the host
			/// machine, whereas MAUI reads all of these from the device.
			/// </summary>
			public string Model => "stand-in";
			public string Manufacturer => "stand-in";
			public string Name => Environment.MachineName;
			public string VersionString => "14";
			public Version Version => new( 14, 0 );
			public DevicePlatform Platform => DevicePlatform.Android;
			public DeviceIdiom Idiom => DeviceIdiom.Phone;
			/// <summary>
			/// Always reports a virtual device; MAUI reports Physical on real hardware.
			/// </summary>
			public DeviceType DeviceType => DeviceType.Virtual;
		}
	}

	/// <summary>このマシンのネットワークインターフェースから見た通信状態。機内モードにすると切れる</summary>
	public sealed class 通信状態 : IConnectivity
	{
		public static bool 機内モード { get; set; }

		public NetworkAccess NetworkAccess => 機内モード ? NetworkAccess.None
			: NetworkInterface.GetAllNetworkInterfaces().Any( n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback )
				? NetworkAccess.Internet : NetworkAccess.Local;

		/// <summary>
		/// Reports Ethernet for any connection, or none in airplane mode, where Android reports the
		/// actual type, such as WiFi or Cellular.
		/// </summary>
		public IEnumerable<ConnectionProfile> ConnectionProfiles => 機内モード ? [] : [ ConnectionProfile.Ethernet ];

		/// <summary>
		/// Handlers are dropped, so the event never fires, while MAUI raises it when the connection
		/// changes.
		/// </summary>
		public event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged { add { } remove { } }
	}

	/// <summary>Preferences。LocalApplicationData の下のファイルに置くので、次の起動でも残っている</summary>
	internal sealed class 設定ファイル( string パッケージ名 ) : IPreferences
	{
		// Android と同じく、アプリのデータフォルダはインストールのときからある
		private readonly string パス = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create ), パッケージ名, "preferences.json" );
		private Dictionary<string, Dictionary<string, string>>? 棚;

		private Dictionary<string, Dictionary<string, string>> 全部 => 棚 ??= File.Exists( パス )
			? JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>( File.ReadAllText( パス ) )! : new();

		private Dictionary<string, string> 段( string? sharedName )
		{
			lock( this ) {
				if( !全部.TryGetValue( sharedName ?? "", out var 値 ) ) 全部[ sharedName ?? "" ] = 値 = new();
				return 値;
			}
		}

		private void 書く()
		{
			lock( this ) {
				Directory.CreateDirectory( Path.GetDirectoryName( パス )! );
				File.WriteAllText( パス, JsonSerializer.Serialize( 全部 ) );
			}
		}

		public bool ContainsKey( string key, string? sharedName = null ) => 段( sharedName ).ContainsKey( key );
		public void Remove( string key, string? sharedName = null ) { 段( sharedName ).Remove( key ); 書く(); }
		public void Clear( string? sharedName = null ) { 段( sharedName ).Clear(); 書く(); }

		public void Set<T>( string key, T value, string? sharedName = null )
		{
			if( value == null ) { Remove( key, sharedName ); return; }
			段( sharedName )[ key ] = Convert.ToString( value, CultureInfo.InvariantCulture )!;
			書く();
		}

		public T Get<T>( string key, T defaultValue, string? sharedName = null ) =>
			段( sharedName ).TryGetValue( key, out var 値 ) ? (T)Convert.ChangeType( 値, typeof( T ), CultureInfo.InvariantCulture ) : defaultValue;
	}

	/// <summary>アプリの外（電話、ほかのアプリ、ブラウザ）。電話が開くものをこのホストの画面に出す</summary>
	internal sealed class 端末の外 : ILauncher, IPhoneDialer, IBrowser
	{
		/// <summary>
		/// IsSupported and CanOpenAsync always report true, and every open only prints. MAUI checks
		/// for an app that can handle the request and then starts it.
		/// </summary>
		public bool IsSupported => true;
		public void Open( string number ) => Console.WriteLine( $"[電話] {number} にかける" );
		public Task<bool> CanOpenAsync( Uri uri ) => Task.FromResult( true );
		public Task<bool> OpenAsync( Uri uri ) { Console.WriteLine( $"[外部アプリ] {uri}" ); return Task.FromResult( true ); }
		public Task<bool> OpenAsync( OpenFileRequest request ) { Console.WriteLine( $"[外部アプリ] {request.File?.FullPath}" ); return Task.FromResult( true ); }
		public Task<bool> TryOpenAsync( Uri uri ) => OpenAsync( uri );
		public Task<bool> OpenAsync( Uri uri, BrowserLaunchOptions options ) { Console.WriteLine( $"[ブラウザ] {uri}" ); return Task.FromResult( true ); }
	}

	public partial class Activity
	{
		internal void 作る() => OnCreate( null );
		internal void 新しいIntent( Intent intent ) => OnNewIntent( intent );
	}
}
