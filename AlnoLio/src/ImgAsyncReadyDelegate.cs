/*
 * Declares a callback type with no parameters that returns nothing.
 */
namespace AlnoLio
{
	public delegate void ImgAsyncReadyDelegate();
}
