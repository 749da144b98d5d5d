using System;

namespace NordeLor
{
	/// <summary>
	/// Document event listener
	/// </summary>
	public interface DocEventListener
	{
		/// <summary>
		/// handle document created event
		/// </summary>
		void Created(DocEvent e);
		/// <summary>
		/// handle document disposed event
		/// </summary>
		void Disposed(DocEvent e);
		/// <summary>
		/// handle document printed event
		/// </summary>
		void Printed(DocEvent e);
		/// <summary>
		/// handle document save is done event
		/// </summary>
		void SaveDone(DocEvent e);
		/// <summary>
		/// handle document saved event
		/// </summary>
		void Saved(DocEvent e);
		/// <summary>
		/// handle document unhanded event
		/// </summary>
		void Unhandled(DocEvent e);
		/// <summary>
		/// OfficeType
		/// </summary>
		/// <returns>office type</returns>
		int GetOfficeType();
		/// <summary>
		/// The int is meant to hold an OfficeType value.
		/// </summary>
		void SetOfficeType(int officeType);
		/// <summary>
		/// Gets path
		/// </summary>
		/// <returns>path</returns>
		String GetPath();
		/// <summary>
		/// Pairs with GetPath.
		/// </summary>
		void SetPath(String path);
		/// <summary>
		/// Gets document ID
		/// </summary>
		/// <returns>document ID</returns>
		String GetDocID();
		/// <summary>
		/// Pairs with GetDocID. A string ID, separate from the numeric one in SetID.
		/// </summary>
		void SetDocID(String docID);
		/// <summary>
		/// Gets document ID - defined by applications
		/// </summary>
		/// <returns>document ID</returns>
		long GetID();
		/// <summary>
		/// Pairs with GetID and holds the numeric, application-defined ID.
		/// </summary>
		void SetID(long id);
		/// <summary>
		/// Pairs with GetTitle.
		/// </summary>
		void SetTitle(String title);
		String GetTitle();

		/// <summary>
		/// <see cref="Office.SetSpecialID"/>
		/// </summary>
		/// <returns>special ID</returns>
		int GetSpecialID();
		/// <summary>
		/// <see cref="Office.SetSpecialID"/>
		/// </summary>
		/// <param name="specialID">special ID</param>
		void SetSpecialID(int specialID);
		/// <summary>
		/// Is document already disposed ?
		/// </summary>
		/// <returns>disposed or not</returns>
		bool IsDisposed();
		/// <summary>
		/// Set busy
		/// </summary>
		/// <param name="busy">busy</param>
		void SetBusy(bool busy);
		/// <summary>
		/// Gets busy
		/// </summary>
		/// <returns>busy</returns>
		bool IsBusy();
	}
}
