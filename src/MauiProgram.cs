using BarcodeScanning;
using CommunityToolkit.Maui;
using Microsoft.Maui.Handlers;
using Mivinia.Platforms.Android.Handlers;

namespace Mivinia
{
	public static class MauiProgram
	{
		public static MauiApp CreateMauiApp()
		{
			var builder = MauiApp.CreateBuilder();
			builder
				.UseMauiApp<App>()
				.UseMauiCommunityToolkit()
				.UseBarcodeScanning()
				.ConfigureFonts(fonts =>
				{
					fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
					fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
					// The alias names are what XAML and code use as FontFamily; the file names
					// must match the bundled font assets.
					fonts.AddFont("Font Awesome 6 Free-Regular-400.otf", "FontAwesome-Regular");
					fonts.AddFont("Font Awesome 6 Free-Solid-900.otf", "FontAwesome-Solid");
				})
				.ConfigureMauiHandlers(handlers =>
				{
					// Every Shell in the app is drawn by this renderer instead of the default one.
					handlers.AddHandler<Shell, CustomShellRenderer>();
				});
#if ANDROID
            // Runs for every toolbar, so all navigation bars lose their side insets, letting a
            // custom title view span the full width.
            ToolbarHandler.Mapper.AppendToMapping("CustomNavigationView",
                (handler, view) =>
                {
                    // ナビゲーションバー内の左右の余白を消す
                    handler.PlatformView.ContentInsetStartWithNavigation = 0;
                    handler.PlatformView.SetContentInsetsAbsolute(0, 0);
                }
            );
#endif
            return builder.Build();
		}
	}
}
