/*
 * Defines a MAUI page that gives BasePage the file name "CustomerId.htm" when it is constructed.
 */
using Microsoft.Maui.Controls;

namespace Mivinia.Views;

public partial class Customer : BasePage
{
	public Customer() : base("CustomerId.htm")
	{
	}
}
