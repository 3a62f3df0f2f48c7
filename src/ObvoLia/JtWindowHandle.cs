using System;
using Autodesk.Revit.DB;
using System.Windows.Forms;
using Autodesk.Revit.UI;

namespace ObvoLia
{
   
	// This wraps a HWND so that a dialog can be set modal to Revit.
	public class JtWindowHandle:IWin32Window
	{
		private IntPtr _hWnd;//用于表示指向资源的句柄

		public JtWindowHandle(IntPtr h)
			 => _hWnd = h;

		public IntPtr Handle 
			 => _hWnd;
	}

	 
}
