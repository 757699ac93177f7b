// スタンドイン: Plugin.Maui.ScreenBrightness（ここでは提供されていない）。画面は端末なので、明るさはこのホストが持つ値。
namespace Plugin.Maui.ScreenBrightness;

public interface IScreenBrightness
{
	float Brightness { get; set; }
}

public static class ScreenBrightness
{
	public static IScreenBrightness Default { get; } = new 端末の画面();
}

/// <summary>アプリが明るさを決めていない間（-1）は端末自身の明るさ（端末の明るさ）が見える</summary>
public class 端末の画面 : IScreenBrightness
{
	private float アプリの明るさ = -1f;

	public float 端末の明るさ { get; set; } = 0.5f;

	public float Brightness
	{
		get => アプリの明るさ < 0 ? 端末の明るさ : アプリの明るさ;
		set
		{
			アプリの明るさ = value < 0 ? -1f : Math.Min( value, 1f );
			// Each set is printed to standard output, unlike the real plugin.
			Console.WriteLine( $"[画面の明るさ] {Brightness:0.0}" );
		}
	}
}
