using Microsoft.Maui.Controls.Platform.Compatibility;

namespace Mivinia.Platforms.Android.Handlers
{
	/// <summary>
	/// アプリのすべての Shell を描くレンダラー（MauiProgram で登録）
	/// </summary>
	internal class CustomShellRenderer : ShellRenderer
	{
	}
}
