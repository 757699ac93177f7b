// スタンドイン: CommunityToolkit.Maui（ここでは提供されていない）。アプリが呼ぶメンバーだけ。
// トーストはこのホストの画面（標準出力）に出す。
namespace CommunityToolkit.Maui
{
	public static class AppBuilderExtensions
	{
		public static MauiAppBuilder UseMauiCommunityToolkit( this MauiAppBuilder builder ) => builder;
	}
}

namespace CommunityToolkit.Maui.Core
{
	public enum ToastDuration { Short, Long }
}

namespace CommunityToolkit.Maui.Alerts
{
	using CommunityToolkit.Maui.Core;

	public class Toast
	{
		public string Text { get; private init; } = "";
		public ToastDuration Duration { get; private init; }

		public static Toast Make( string message, ToastDuration duration = ToastDuration.Short, double textSize = 14 ) =>
			new() { Text = message, Duration = duration };

		public Task Show( CancellationToken token = default )
		{
			// Prints the text to standard output instead of showing a platform toast.
			Console.WriteLine( $"[トースト] {Text}" );
			return Task.CompletedTask;
		}
	}
}
