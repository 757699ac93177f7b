#pragma warning disable 1591

namespace Mivinia
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Android.Resource.Designer", "9.0.60.12")]
	public class Resource : global::_Microsoft.Android.Resource.Designer.ResourceConstant
	{
	}
}
