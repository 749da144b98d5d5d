using System.Runtime.InteropServices;

namespace AlnoLio
{
	/// <summary>
	/// The browser engine's event interface (DWebBrowserEvents2), with the one member that
	/// ExtendedWebBrowser takes: the engine calls it by its dispatch id.
	/// </summary>
	[ComImport, Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), TypeLibType(TypeLibTypeFlags.FHidden)]
	public interface DWebBrowserEvents2
	{
		[DispId(273)]
		void NewWindow3([In, Out, MarshalAs(UnmanagedType.IDispatch)] ref object ppDisp, [In, Out] ref bool Cancel,
			[In] uint dwFlags, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrlContext, [In, MarshalAs(UnmanagedType.BStr)] string bstrUrl);
	}
}
