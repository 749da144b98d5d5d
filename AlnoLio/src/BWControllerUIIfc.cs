/*
 * The UI surface that the controller and its view drive: busy and idle state, process status,
 * toolbar and menu items addressed by id, events, title, logo and connection state. BWController
 * calls handleLoginError when a login fails, setConnected and then showConnectionInfo after a
 * login succeeds, and loggedOut after logout has finished. BWControllerView forwards process
 * events through triggerEvent and passes its toolbar and menu commands to the item methods.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using BWXmlRpcClient;

namespace AlnoLio
{
	public interface BWControllerUIIfc
	{
		void setIdle();
		void setBusy(string cmnt);
		void sessionDied();
		void setComBusy(bool busy);
		void setProcStatus(string status);
		void setProcProgress(int perc);
		void setProcError(string error);
		void addToolbarItem(ToolStripItem i);
		void setToolbarItemsEnabled(bool enabled, params string[] ids);
		void setToolbarItemsChecked(bool state, params string[] ids);
		void setToolbarItemsProperty(string name, string value, params string[] ids);
		void removeToolbarItems(params string[] ids);
		void addMenuItem(BWMenuElement elem, string subKey, BWSession s);
		void setMenuItemsEnabled(bool enabled, params string[] ids);
		void setMenuItemsChecked(bool check, params string[] ids);
		void removeMenuItems(params string[] ids);
		void triggerEvent(string name, Hashtable args);
		void showStatus(string status);
		void showError(string error);
		void setTitle(string title);
		void setLogo(Image logo);
		void setConnected(string uri);
		void showConnectionInfo(string uri, long sid);
		void showConnectionError(string error);
		/// <summary>
		/// A failed login whose error code stayed Success arrives here as LOGIN_FAILED.
		/// </summary>
		void handleLoginError(BWError.Code error);
		bool needsButtonRenderPatch();
		void updateUserData(string passwd, string user, bool auto, bool restart);
		object Invoke(Delegate d);
		void loggedOut();
		void setInactive();
	}
}
