/*
 * Declares a callback that receives one BWPortlet.
 */
namespace AlnoLio
{
	public delegate void PortletCreatedHandler(BWPortlet p);
}
