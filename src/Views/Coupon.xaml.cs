/*
 * Shows the server's Coupon.htm through BasePage's posted form.
 */
namespace Mivinia.Views;

public partial class Coupon : BasePage
{
	public Coupon() : base( "Coupon.htm" ) { }
}
