/*
 * Defines a MAUI page that gives BasePage the file name "Message.htm" when it is constructed.
 */
using Microsoft.Maui.Controls;

namespace Mivinia.Views;

public partial class Message : BasePage
{
	public Message() : base("Message.htm")
	{
	}
}
