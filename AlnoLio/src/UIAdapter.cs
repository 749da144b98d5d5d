/*
 * Lets the controller run without a window by implementing BWControllerUIIfc with members that do
 * nothing. Every member is virtual, so a subclass can override just the notifications it cares
 * about and inherit silent no-ops for the rest.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using BWXmlRpcClient;
using System.Collections;

namespace AlnoLio
{
    /// <summary>
    /// A dummy implementation of the UI interface which allows to use the
    /// Controller from non UI applications.
    /// </summary>
    public class UIAdapter : BWControllerUIIfc
    {
        private static object[] EMPTY_RESPONSE = new object[0];

        //
        //    implementing the BWControllerUIIfc interface
        //

        public virtual void setIdle() {}
        /// <summary>
        /// Status, progress and error reports are dropped, so a non-visual caller sees none of them
        /// unless it overrides these.
        /// </summary>
        public virtual void setBusy( string cmnt ) {}
        public virtual void sessionDied() {}
        public virtual void setComBusy( bool busy ) {}

        public virtual void setProcStatus( string status ) {}
        public virtual void setProcProgress( int perc ) {}
        public virtual void setProcError( string error ) {}

        /// <summary>
        /// Toolbar and menu calls are ignored even for unknown ids, since no items are ever stored.
        /// </summary>
        public virtual void addToolbarItem( ToolStripItem i ){}
        public virtual void setToolbarItemsEnabled( bool enabled, params string[] ids ){}
        public virtual void setToolbarItemsChecked( bool state, params string[] ids ){}
        public virtual void setToolbarItemsProperty( string name, string value, params string[] ids ) {}
        public virtual void removeToolbarItems( params string[] ids ){}

        public virtual void addMenuItem( BWMenuElement elem, string subKey, BWSession s ) {}
        public virtual void setMenuItemsEnabled( bool enabled, params string[] ids ) {}
        public virtual void setMenuItemsChecked( bool check, params string[] ids ) {}
        public virtual void removeMenuItems( params string[] ids ) {}

        /// <summary>
        /// Events raised here reach no listener in this class.
        /// </summary>
        public virtual void triggerEvent( string name, Hashtable args ) {}

        public virtual void showStatus( string status ) {}
        public virtual void showError( string error ) {}

        public virtual void setTitle( string title ) {}
        public virtual void setLogo( Image logo ) {}
        public virtual void setConnected( string uri ) {}
        public virtual void showConnectionInfo( string uri, long sid ) {}

        public virtual void showConnectionError( string error ) {}
        public virtual void handleLoginError( BWError.Code error ) {}

        /// <summary>
        /// Always reports false; a subclass returns true to ask for the patch.
        /// </summary>
        public virtual bool needsButtonRenderPatch() {
            return false;
        }

        public virtual void updateUserData( string passwd, string user, bool auto, bool restart ) {}

        /// <summary>
        /// The delegate is not run and null is returned, so code relying on Invoke for its result
        /// or side effects gets neither here.
        /// </summary>
        public virtual Object Invoke( Delegate d ) { return null; }

        public virtual void loggedOut() { }

        public virtual void setInactive() { }
    }

}
