/*
 * Tracks which dialogs are open, which is the root and which is current. Dialogs are added and
 * removed through mapDialog and unmapDialog, and looked up by id, with "root" and an empty id as
 * shortcuts. getActiveOwnerDialog checks the owner named by an opening popup against the current
 * dialog.
 */
using System;
using System.Collections.Generic;

namespace AlnoLio
{
    public class DialogContainer
    {
        private List<BWDialog> _dialogs = new List<BWDialog>();

        private BWDialog _rootDialog;
        private BWDialog _currentDialog;

        public List<BWDialog> Dialogs
        {
            get => _dialogs;
        }
        public BWDialog RootDialog
        {
            get => _rootDialog;
            set => _rootDialog = value;
        }

        public BWDialog CurrentDialog
        {
            get => _currentDialog;
            set => _currentDialog = value;
        }

        public BWDialog this[string id]
        {
            get => getDialog( id );
        }

        public bool contains( BWDialog dlg )
        {
            // A dialog whose Id is null or empty counts as contained whenever a current dialog is
            // set, because getDialog maps that id to CurrentDialog.
            return getDialog( dlg.Id ) != null;
        }
        public BWDialog getDialog( string id )
        {
            if( string.IsNullOrEmpty( id ) )
                return CurrentDialog;
            if( BWSysUtils.equalsIgnoreCase( "root", id ) )
                return RootDialog;
            // Ids are compared ignoring case, and the first match in mapping order wins.
            foreach( BWDialog dlg in _dialogs )
            {
                if( BWSysUtils.equalsIgnoreCase( dlg.Id, id ) )
                    return dlg;
            }
            return null;
        }

        public BWDialog getActiveOwnerDialog(string id)
        {
            BWDialog dlgOwner = null;

            if( string.IsNullOrEmpty( id ) )
                return dlgOwner;

            if( BWSysUtils.equalsIgnoreCase( "root", id ) )
                dlgOwner = RootDialog;
            else
                dlgOwner = _dialogs.Find( d => d.Id.Equals( id ) );

            // A resolved owner other than the current dialog is logged. With VerifyPopupOwner on
            // and the current dialog not excluded, the current dialog replaces it. CurrentDialog
            // must be set here, as its Id is read.
            if( dlgOwner != CurrentDialog )
            {
                string msg;
                if( BWSubsys.VerifyPopupOwner )
                {
                    if( BWSubsys.isInvalidPopupOwner( CurrentDialog.Id ) )
                    {
                        msg = string.Format( "BWDialog open: unexpected dialog owner ( expected: {0}, assigned: {1} ), NO FIX APPLIED (excluded owner ID)", CurrentDialog.Id, id );
                    }
                    else
                    {
                        msg = string.Format( "BWDialog open: unexpected dialog owner ( expected: {0}, assigned: {1} ), FIX APPLIED !", CurrentDialog.Id, id );
                        dlgOwner = CurrentDialog;
                    }
                }
                else
                {
                    msg = string.Format( "BWDialog open: unexpected dialog owner ( expected: {0}, assigned: {1} ), NO FIX APPLIED !", CurrentDialog.Id, id );
                }
                BWLog.warning( msg );
                BWLog.dbg( msg );
            }
            return dlgOwner;
        }

        public bool closeDialog( string id )
        {
            BWDialog dlg = getDialog( id );
            if( dlg != null )
            {
                dlg.close();
                return true;
            }
            return false;
        }

        public void closeDialogs()
        {
            // Each close must unmap its dialog, otherwise this loop never ends. Closing from the
            // end closes the most recently mapped dialogs first.
            while( _dialogs.Count > 0 )
            {
                _dialogs[_dialogs.Count - 1].close();
            }
        }

        public void mapDialog( BWDialog dlg )
        {
            _dialogs.Add( dlg );
        }

        public void unmapDialog( BWDialog dlg )
        {
            _dialogs.Remove( dlg );
        }

        public void f_Deactivate( object sender, EventArgs e )
        {
            // Event-handler signature; losing activation makes the root dialog current again.
            CurrentDialog = RootDialog;
        }

    }
}
