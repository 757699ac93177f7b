/*
 * Controls how an Android WebView reacts to page loads, HTTP and network errors, and link
 * navigation. The page-load callbacks keep the view background transparent while a page loads and
 * turn it white once the page finishes. The error callbacks ignore 402 responses, favicon requests
 * and non-main-frame failures. They blank the view and pass /api_store/ failures to
 * AppLauncher.ストアを開く, and otherwise move the Shell to ErrorPage. ShouldOverrideUrlLoading sends
 * tel: links, /GoTo/ tab links and URLs outside 保存データ.URL away from the WebView, and lets the rest
 * load inside it.
 */
using Android.OS;
using Mivinia.lib;
using System;
using System.Linq;

namespace Mivinia.Platforms.Android
{
    internal class CustomWebViewClient : global::Android.Webkit.WebViewClient
	{
		public CustomWebViewClient()
		{
		}

		public override void OnPageStarted( global::Android.Webkit.WebView view, string url, global::Android.Graphics.Bitmap favicon )
		{
			// 一旦透過にして背景を非表示。ページ表示後にOnPageFinished内で白にする
			view.SetBackgroundColor( global::Android.Graphics.Color.Transparent );

			base.OnPageStarted( view, url, favicon );
		}

		public override void OnPageFinished( global::Android.Webkit.WebView view, string url )
		{
			view.SetBackgroundColor( global::Android.Graphics.Color.White );

			base.OnPageFinished( view, url );
		}

		public override async void OnReceivedHttpError( global::Android.Webkit.WebView view, global::Android.Webkit.IWebResourceRequest request, global::Android.Webkit.WebResourceResponse errorResponse )
		{
			// お試しモードで402エラー。ログインページにリダイレクトされるので、無視する
			if( errorResponse.StatusCode == 402 ) {
				return;
			}

			// EncodedSchemeSpecificPart drops the scheme, so the checks below match text anywhere
			// after it, such as //host/api_store/item.
			string url = request.Url.EncodedSchemeSpecificPart;

			// ストアファイル取得時の/api_store/favicon_ico は例外
			if( url.EndsWith( "/favicon.ico" ) ) {
				return;
			}

			// ストアファイル取得時の処理
			if( url.Contains( "/api_store/" ) ) {
				view.LoadUrl( "about:blank" );
				AppLauncher.ストアを開く( url, String.Empty );
				return;
			}

			// Below API 23 errors are ignored here, and only main-frame failures lead to
			// ErrorPage, so a failed subresource leaves the current page in place.
			if( !OperatingSystem.IsOSPlatformVersionAtLeast( "android", 23 ) ) {
				return;
			}

			if( !request.IsForMainFrame ) {
				return;
			}

			base.OnReceivedHttpError( view, request, errorResponse );

			await Shell.Current.GoToAsync( nameof( Views.ErrorPage ) );
		}

		public override async void OnReceivedError( global::Android.Webkit.WebView view, global::Android.Webkit.IWebResourceRequest request, global::Android.Webkit.WebResourceError error )
		{
			if( !OperatingSystem.IsOSPlatformVersionAtLeast( "android", 23 ) ) {
				return;
			}

			if( !request.IsForMainFrame ) {
				return;
			}

			base.OnReceivedError( view, request, error );

			await Shell.Current.GoToAsync( nameof( Views.ErrorPage ) );
		}

		public override bool ShouldOverrideUrlLoading( global::Android.Webkit.WebView view, string? url )
		{
			if( url == null ) {
				return false;
			}

			// 電話
			if( url.StartsWith( "tel:" ) ) {
				AppLauncher.電話を開く( url );
				return true;
			}

			// タブアイコンJSによるタブ移動
			if( url.Contains( "/GoTo/" ) ) {
				アプリ共有データ.ChangeCurrentTab( url );
				return true;
			}

			// WebView内で表示するURLの場合
			if( url.EndsWith( "showWebView=true" ) ) {
				return false;
			}

			// 自分ドメイン外
			if( !url.StartsWith( 保存データ.URL ) ) {
				AppLauncher.アプリを開く( url );
				return true;
			}

			// Same-domain URLs load normally in the WebView.
			return false;
		}
	}
}
