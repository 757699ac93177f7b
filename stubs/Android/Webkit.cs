// スタンドイン: Android.Webkit の WebView と WebViewClient。描画はしない。
// リンクをたどるとき、Android の WebView と同じく先にクライアントに任せるかを聞き、読み込むページの HTTP エラーはクライアントに知らせる。
namespace Android.Webkit
{
	public interface IWebResourceRequest
	{
		Android.Net.Uri Url { get; }
		bool IsForMainFrame { get; }
	}

	public class WebResourceResponse( int statusCode )
	{
		public int StatusCode { get; } = statusCode;
	}

	public class WebResourceError( string description )
	{
		public string Description { get; } = description;
	}

	public class WebViewClient
	{
		public virtual void OnPageStarted( WebView view, string url, Android.Graphics.Bitmap? favicon ) { }
		public virtual void OnPageFinished( WebView view, string url ) { }
		public virtual void OnReceivedHttpError( WebView view, IWebResourceRequest request, WebResourceResponse errorResponse ) { }
		public virtual void OnReceivedError( WebView view, IWebResourceRequest request, WebResourceError error ) { }
		public virtual bool ShouldOverrideUrlLoading( WebView view, string? url ) => false;
	}

	public class WebView
	{
		private static readonly HttpClient 通信 = new();

		private record 要求( Android.Net.Uri Url, bool IsForMainFrame ) : IWebResourceRequest;

		public WebViewClient Client { get; private set; } = new();
		public string? Url { get; private set; }
		public Android.Graphics.Color BackgroundColor { get; private set; }

		public void SetWebViewClient( WebViewClient client ) => Client = client;
		public void SetBackgroundColor( Android.Graphics.Color color ) => BackgroundColor = color;

		/// <summary>表示中のページのリンクをたどる</summary>
		public void FollowLink( string url )
		{
			// FollowLink is not an Android method; it acts like a tap on a page link, asking
			// ShouldOverrideUrlLoading before loading.
			if( !Client.ShouldOverrideUrlLoading( this, url ) ) LoadUrl( url );
		}

		public async void LoadUrl( string url )
		{
			Url = url;
			Client.OnPageStarted( this, url, null );
			if( url != "about:blank" ) {
				var 要求 = new 要求( new Android.Net.Uri( url ), true );
				try {
					// The response body is discarded, so scripts, forms and subresources are never
					// loaded.
					using var 応答 = await 通信.GetAsync( url );
					if( !応答.IsSuccessStatusCode ) Client.OnReceivedHttpError( this, 要求, new WebResourceResponse( (int)応答.StatusCode ) );
				} catch( Exception e ) when( e is HttpRequestException or InvalidOperationException ) {
					Client.OnReceivedError( this, 要求, new WebResourceError( e.Message ) );
				}
			}
			if( Url == url ) Client.OnPageFinished( this, url );
		}
	}
}
