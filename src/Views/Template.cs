/*
 * Builds a page that hosts a WebView over a spinning ActivityIndicator. Each time the page
 * appears, it loads a self-submitting HTML form that POSTs the stored company, store, customer,
 * password, build and session-clear values to the page found from the current Shell tab title.
 * Appearing also records the previous screen names in アプリ共有データ, sets IsSessionClear back to false
 * after it has been sent, and adds a brightness button when the page asks for one. Loaded attaches
 * CustomWebViewClient to the native Android WebView. The button toggles screen brightness between
 * 1.0 and -1, using InitialBrightness to remember the starting level.
 */
using Mivinia.lib;
using Mivinia.Models;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.ApplicationModel;
using static Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific.WebView;

namespace Mivinia.Views
{
	public class Template : ContentPage
	{
		private WebView webView;

		public Template()
		{
			webView = new WebView { Background = Colors.Transparent };

			Grid grid = new()
			{
				Children = {
					new ActivityIndicator() {
						Color = Colors.Gray,
						HorizontalOptions = LayoutOptions.Center,
						IsRunning = true
					}
				}
			};
			// The WebView is added after the indicator, so it draws on top, and its transparent
			// background lets the spinner show through until the client turns it white.
			grid.Children.Add( webView );

			Content = grid;

			webView.On<Microsoft.Maui.Controls.PlatformConfiguration.Android>().EnableZoomControls( true );

			Appearing += ContentPageAppearing;
			Loaded += ContentPageLoaded;
		}

		protected void ContentPageAppearing( object? sender, System.EventArgs e )
		{
			// The title of the innermost Shell item picks the PageInfo, and a null title falls
			// back to an empty key.
			PageInfo page = アプリ共有データ.GetWebViewPage( Shell.Current.CurrentItem.CurrentItem.CurrentItem.Title ?? "" );
			if( !String.IsNullOrEmpty( page.Page ) ) {
				// A Page of menu.htm, for example, is stored as menu, and tab-type pages also
				// become 直前タブ画面.
				アプリ共有データ.直前画面 = page.Page.Replace( ".htm", "" );
				if( page.Type == "tab" ) {
					アプリ共有データ.直前タブ画面 = アプリ共有データ.直前画面;
				}
			}

			// The values are placed into the markup as they are, and the inline script submits the
			// form as soon as the HTML loads, so the WebView ends on the server's response to the
			// POST.
			webView.Source = new HtmlWebViewSource() {
				Html = $@"
				<html>
					<body>
						<form action = '{保存データ.URL}{page.Page}' method = 'post' id = 'main'>
							<input type = 'hidden' id = 'COMPANY' name = 'COMPANY' value = '{保存データ.会社コード}'>
							<input type = 'hidden' id = 'STORE' name = 'STORE' value = '{保存データ.店舗コード}'>
							<input type = 'hidden' id = 'CUST' name = 'CUST' value = '{保存データ.顧客コード}'>
							<input type = 'hidden' id = 'PASS' name = 'PASS' value = '{保存データ.パスワード}'>
							<input type = 'hidden' id = 'BUILDNO' name = 'BUILDNO' value = '{AppInfo.Current.BuildString}'>
							<input type = 'hidden' id = 'IsSessionClear' name = 'IsSessionClear' value = '{アプリ共有データ.IsSessionClear}'>
						</form>
					</body>
					<script>
						document.getElementById( 'main' ).submit();
					</script>
				</html>"
			};

			#region SessionDataクリア
			// This runs after the form string is built, so a true value is posted once and later
			// appearances post False.
			if( アプリ共有データ.IsSessionClear ) {
				アプリ共有データ.IsSessionClear = false;
			}
			#endregion

			#region 明るさボタン表示 (再表示の場合の処理を明記する無駄を避けるため、ここで判定)
			if( page.IsShowBrightButton ) {
				ImageButton brightButton = new() {
					Source = "denkyu.png",
					MinimumHeightRequest = 32,
					MinimumWidthRequest= 32,
					Opacity= 0.8,
					Padding= 0,
					Margin= 5,
					HorizontalOptions = LayoutOptions.End,
					VerticalOptions = LayoutOptions.Start
				};
				brightButton.Clicked += brightButtonClicked;

				// Appearing fires on every return to the page, so an existing ImageButton in the
				// grid prevents a second one, though a new button is still created each time.
				if( Content is Grid grid && !grid.Children.Any( child => child is ImageButton ) ) {
					grid.Children.Add( brightButton );
				}
			}
			#endregion
		}

		protected void ContentPageLoaded( object? sender, System.EventArgs e )
		{
			if( webView.Handler.PlatformView is global::Android.Webkit.WebView webViewDroid ) {
				webViewDroid.SetWebViewClient( new Platforms.Android.CustomWebViewClient() );
			}
		}

		private async void brightButtonClicked( object? sender, System.EventArgs e )
		{
			#region 画面の明るさ初期設定 (プラグインで前回アプリ起動時の値を取る必要あるため、ここで判定)
			// A value of 0.0 means no level has been captured yet, so the first tap reads the
			// current brightness as the starting level.
			if( アプリ共有データ.InitialBrightness == 0.0f ) {
				アプリ共有データ.InitialBrightness = Plugin.Maui.ScreenBrightness.ScreenBrightness.Default.Brightness;
			}
			#endregion

			#region 明るさ最大の場合
			// When the starting level is already 1.0, the brightness is not changed and the value
			// is cleared, so the next tap reads the brightness again.
			if( アプリ共有データ.InitialBrightness == 1.0f ) {
				await Toast.Make( "画面の明るさはすでに最大です", ToastDuration.Short, 10 ).Show();
				アプリ共有データ.InitialBrightness = 0.0f;
				return;
			}
			#endregion

			// 画面の明るさを反転
			if( Plugin.Maui.ScreenBrightness.ScreenBrightness.Default.Brightness == 1.0f ) {
				Plugin.Maui.ScreenBrightness.ScreenBrightness.Default.Brightness = -1f;
				アプリ共有データ.InitialBrightness = 0.0f;
			} else {
				Plugin.Maui.ScreenBrightness.ScreenBrightness.Default.Brightness = 1.0f;
			}
		}
	}
}
