/*
 * Shows a server page in a WebView: each time the page appears, it loads a generated HTML form
 * that posts the stored company, store, customer, password and build values to the stored base URL
 * plus this page's path. The WebView comes from the control template in OnApplyTemplate, and the
 * Appearing handler relies on it being set by then. On Loaded, a custom Android web client is
 * attached to the native view. A button toggles screen brightness between full and a reset value,
 * with shared state tracking the starting level.
 */
using Plugin.Maui.ScreenBrightness;
using Mivinia.Platforms.Android;
using Mivinia.lib;

namespace Mivinia.Views;

public partial class BasePage : ContentPage
{
    protected string page;
    protected WebView webView;

    public BasePage()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Subclasses pass the path appended to the stored URL; Coupon passes "Coupon.htm".
    /// </summary>
    public BasePage( string page ) : this() { this.page = page; }

    protected override void OnApplyTemplate()
    {
        base.OnApplyTemplate();
        // Stays null if the template has no element with this name, and the Appearing handler
        // would then fail.
        webView = ( WebView ) GetTemplateChild( "WebViewPage" );
    }
    protected void ContentPageAppearing( object sender, EventArgs e )
    {
        // A page's ToString gives its full type name, so "Mivinia.Views.Coupon" is stored as
        // "Coupon".
        アプリ共有データ.直前画面 = sender.ToString().Replace( "Mivinia.Views.", "" );
        // The script submits the form as soon as it loads, so the WebView moves on to the server's
        // response.
        webView.Source = new HtmlWebViewSource()
        {
            Html =
                $@"
				<html>
					<body>
						<form action = '{Attr( $"{保存データ.URL}{page}" )}' method = 'post' id = 'main'>
							<input type = 'hidden' id = 'COMPANY' name = 'COMPANY' value = '{Attr( 保存データ.会社コード )}'>
							<input type = 'hidden' id = 'STORE' name = 'STORE' value = '{Attr( 保存データ.店舗コード )}'>
							<input type = 'hidden' id = 'CUST' name = 'CUST' value = '{Attr( 保存データ.顧客コード )}'>
							<input type = 'hidden' id = 'PASS' name = 'PASS' value = '{Attr( 保存データ.パスワード )}'>
							<input type = 'hidden' id = 'BUILDNO' name = 'BUILDNO' value = '{Attr( AppInfo.Current.BuildString )}'>
						</form>
					</body>
					<script>
						document.getElementById( 'main' ).submit();
					</script>
				</html>"
        };
    }
    private static string Attr( object value )
    {
        // Null becomes an empty string, and encoding keeps quotes in a value from ending the
        // single-quoted attribute early.
        return System.Net.WebUtility.HtmlEncode( value?.ToString() ?? "" );
    }
    /// <summary>
    /// The native view is reached through the handler, which exists once the page is loaded.
    /// </summary>
    protected void ContentPageLoaded( object sender, EventArgs e )
    {
        ( webView.Handler.PlatformView as global::Android.Webkit.WebView ).SetWebViewClient( new CustomWebViewClient() );
    }
    protected async void brightButtonClicked( object sender, EventArgs e )
    {
        // Zero means no starting level is recorded yet, so the first press records the current
        // level.
        if( アプリ共有データ.InitialBrightness == 0 ) アプリ共有データ.InitialBrightness = ScreenBrightness.Default.Brightness;
        // If the screen was already at full brightness on the first press, the toast is shown and
        // the record is cleared so the next press reads the level again.
        if( アプリ共有データ.InitialBrightness == 1 )
        {
            await CommunityToolkit.Maui.Alerts.Toast.Make( "画面の明るさはすでに最大です", CommunityToolkit.Maui.Core.ToastDuration.Short, 10 ).Show();
            アプリ共有データ.InitialBrightness = 0;
            return;
        }
        if( ScreenBrightness.Default.Brightness == 1 )
        {
            // Example: starting at 0.4, the first press records 0.4 and sets 1; the second press
            // lands here, sets -1 and clears the record.
            ScreenBrightness.Default.Brightness = -1;
            アプリ共有データ.InitialBrightness = 0;
        }
        else ScreenBrightness.Default.Brightness = 1;
    }
}
