namespace Mivinia.lib
{
	/// <summary>
	/// アプリの外（電話・ほかのアプリ）を開く
	/// </summary>
	public static class AppLauncher
	{
		/// <summary>
		/// tel: リンクの番号で電話を開く
		/// </summary>
		public static void 電話を開く( string url )
		{
			if( PhoneDialer.Default.IsSupported ) {
				// Expects a tel: prefix; "tel:03%2D1" dials 03-1.
				PhoneDialer.Default.Open( Uri.UnescapeDataString( url.Substring( "tel:".Length ) ) );
			}
		}

		public static async void アプリを開く( string url ) => await Launcher.Default.OpenAsync( url );

		/// <summary>
		/// スキームなしで渡されたストアファイルのアドレスに、保存データ.URL のスキームを付けて外で開く
		/// </summary>
		public static async void ストアを開く( string url, string 追加 ) =>
			await Launcher.Default.OpenAsync( new Uri( 保存データ.URL! ).Scheme + ":" + url + 追加 );
	}
}
