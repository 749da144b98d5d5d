/*
 * Detects which Word version is installed, exposes shared Word and Excel automation instances, and
 * maps document types to application descriptors. The constructor runs init, which probes the
 * installation through GetInstallPath and loads the EmptyDoc and EmptyXls byte arrays from the
 * PrineLia.DocResources resources into static fields. GetInstallPath tries Office 16.0, then 15.0,
 * then 14.0. For each version it tries a 32-bit InstallRoot key first, then a native 64-bit key
 * confirmed by WINWORD.EXE in a fixed folder; the first hit sets _installPath, _strName and
 * _strVersion. The install path, application instances and empty-document bytes are static and
 * shared by every instance, while the template service path is cached per instance.
 */
using NordeLor;
using Microsoft.Win32;
using System;
using System.IO;
using System.Reflection;
using System.Resources;

namespace PrineLia
{
	/// <summary>
	/// Microsoft Office installation and application access.
	/// </summary>
	public class MSOOfficeInfo : OfficeInfo
	{
		/// <summary>
		/// IntPtr.Size is 8 in a 64-bit process, where a 32-bit Office registers under Wow6432Node.
		/// In a 32-bit process, registry redirection already maps the plain path to that view.
		/// </summary>
		protected static string _installationPathRegistryEntryNameWord14 = System.IntPtr.Size == 8 ? @"Software\Wow6432Node\Microsoft\Office\14.0\Word\InstallRoot" : @"Software\Microsoft\Office\14.0\Word\InstallRoot";
		protected static string _installationPathRegistryEntryNameWord15 = System.IntPtr.Size == 8 ? @"Software\Wow6432Node\Microsoft\Office\15.0\Word\InstallRoot" : @"Software\Microsoft\Office\15.0\Word\InstallRoot";
		protected static string _installationPathRegistryEntryNameWord16 = System.IntPtr.Size == 8 ? @"Software\Wow6432Node\Microsoft\Office\16.0\Word\InstallRoot" : @"Software\Microsoft\Office\16.0\Word\InstallRoot";
		/// <summary>
		/// For a 64-bit Office the key alone does not count; each is paired with a fixed install
		/// folder that must contain WINWORD.EXE.
		/// </summary>
		protected static string _registryEntryNameWord14_64 = @"Software\Microsoft\Office\14.0";
		protected static string _installDirWord14_64 = @"C:\Program Files\Microsoft Office\Office14";
		protected static string _registryEntryNameWord15_64 = @"Software\Microsoft\Office\15.0";
		protected static string _installDirWord15_64 = @"C:\Program Files\Microsoft Office\Office15";
		protected static string _registryEntryNameWord16_64 = @"Software\Microsoft\Office\16.0";
		protected static string _installDirWord16_64 = @"C:\Program Files\Microsoft Office\root\Office16";
		/// <summary>
		/// Shared by all instances, this stays null while no Office is found, so the registry is
		/// probed again on every call until a path is found.
		/// </summary>
		protected static string _installPath = null;
		/// <summary>
		/// Template provider keys per version, opened by GetSpecialTplInfoPath in the order 16.0,
		/// 15.0, 14.0.
		/// </summary>
		protected static string _regKeyTplProvider14 = System.IntPtr.Size == 8 ? @"\Software\Wow6432Node\Microsoft\Office\14.0\Common\Spotlight\Providers\Special" : @"\Software\Microsoft\Office\14.0\Common\Spotlight\Providers\Special";	
		protected static string _regKeyTplProvider15 = System.IntPtr.Size == 8 ? @"\Software\Wow6432Node\Microsoft\Office\15.0\Common\Spotlight\Providers\Special" : @"\Software\Microsoft\Office\15.0\Common\Spotlight\Providers\Special";
		protected static string _regKeyTplProvider16 = System.IntPtr.Size == 8 ? @"\Software\Wow6432Node\Microsoft\Office\16.0\Common\Spotlight\Providers\Special" : @"\Software\Microsoft\Office\16.0\Common\Spotlight\Providers\Special";
		protected static string _regServiceURL = "ServiceURL";
		protected static string _regApplication = "Application";
		protected static string _appWord = "WD";
		protected static string _appExcel = "XL";
		protected static string _appPowerPoint = "PP";

		// MSO related constants
		public const string NAME_OFF_DEFAULT		= "Microsoft Office";
		public const string NAME_OFF_2010			= "Microsoft Office 2010";
		public const string NAME_OFF_2013			= "Microsoft Office 2013";
		public const string NAME_OFF_2016			= "Microsoft Office 2016/19/21/365";
		public const string VERS_OFF_DEFAULT		= "";
		public const string VERS_OFF_2010			= "14.0";
		public const string VERS_OFF_2013			= "15.0";
		public const string VERS_OFF_2016			= "16.0";
		/// <summary>
		/// These hold one Word instance and one Excel instance for the whole process, created
		/// lazily by WordApp and ExcelApp.
		/// </summary>
		static protected Microsoft.Office.Interop.Word.Application _wordApp = null;
		static protected Microsoft.Office.Interop.Excel.Application _excelApp = null;

		/// <summary>
		/// These stay null if the resource entry is missing or is not a byte array, because of the
		/// as cast in init.
		/// </summary>
		public static byte[] _baEmptyDoc = null;
		public static byte[] _baEmptyXls = null;
		
		#region CONSTRUCTORS
		public MSOOfficeInfo()
			: base()
		{
			// The result of init is discarded, so a failure shows only in the log and as null
			// empty-document arrays.
			init();
		}
		#endregion

		#region INTERFAZ IOrgnagerExtension
		public static Microsoft.Office.Interop.Word.Application WordApp
		{
			get
			{
				// Reading Documents serves as a liveness probe. If the Word process behind the
				// cached instance has gone away, the COM call throws and a new instance replaces
				// it. Callers therefore get either an instance that has just answered or a newly
				// created one.
				if (_wordApp == null)
				{
					_wordApp = new Microsoft.Office.Interop.Word.ApplicationClass();

					return _wordApp;
				}
				else
				{
					try
					{
						Microsoft.Office.Interop.Word.Documents oDocuments = _wordApp.Documents;
					}
					catch (Exception)
					{
						_wordApp = new Microsoft.Office.Interop.Word.ApplicationClass();

						return _wordApp;
					}
				}

				return _wordApp;
			}
		}

		public static Microsoft.Office.Interop.Excel.Application ExcelApp
		{
			get
			{
				// This uses the same probe-and-recreate pattern as WordApp, with Workbooks as the
				// probe.
				if (_excelApp == null)
				{
					_excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();

					return _excelApp;
				}
				else
				{
					try
					{
						Microsoft.Office.Interop.Excel.Workbooks oWorkbooks = _excelApp.Workbooks;
					}
					catch (Exception)
					{
						_excelApp = new Microsoft.Office.Interop.Excel.ApplicationClass();

						return _excelApp;
					}
				}

				return _excelApp;
			}
		}

		private bool init()
		{
			Office.Log("Initializing MSOffice support...");

			// Microsoft Office installed?
			if (GetInstallPath() == null)
			{
				Office.Log("No (compatible) MSOffice installation found.");
				// With no installation found, name and version fall back to the defaults;
				// otherwise GetInstallPath has already set both.
				_bInstalled = false;
				_strName = NAME_OFF_DEFAULT;
				_strVersion = VERS_OFF_DEFAULT;
			}
			else
				_bInstalled = true;

			// compatibility
			_bCompatible = true;	// Compatibility is given for all versions

			// Load document with some basic properties
			if (_bCompatible)
			{
				Office.Log("Loading empty document from resource...");

				// Get the template
				try
				{
					Assembly assembly = this.GetType().Assembly; // assembly containing the resources
					// The base name must match the embedded resource's full name in this assembly.
					// A missing resource set makes GetObject throw, and init then returns false.
					ResourceManager rmResources = new ResourceManager("PrineLia.DocResources", assembly);

					_baEmptyDoc = rmResources.GetObject("EmptyDoc") as byte[];
					_baEmptyXls = rmResources.GetObject("EmptyXls") as byte[];
				}
				catch (System.Exception ex)
				{
					Office.LogError("MSOOfficeInfo; loading empty document and worksheet", ex);
					return false;
				}
			}

			return true;
		}

		public override int GetOfficeType()
		{
			return (int)OfficeType.MSOFFICE;
		}

		public override string GetOfficeMode()
		{
			// all MSOOffice documents work with MSOmode.
			return "MSOffice";
		}

		public override AppInfo GetApplication(int docType)
		{
			// Document types map in pairs onto four application IDs: 0 and 4 give 0, 1 and 5 give
			// 1, 2 and 6 give 2, and 3 gives 3. For example, 5 yields MSOAppInfo(1). Any other
			// type returns null, so the initial 100 is never passed on.
			int subAppID = 100; 
			if (docType == 0 || docType == 4)
				subAppID = 0;
			else if (docType == 1 || docType == 5)
				subAppID = 1;
			else if (docType == 2 || docType == 6)
				subAppID = 2;
			else if (docType == 3)
				subAppID = 3;
			else
				return null;

			return new MSOAppInfo(subAppID);
		}
		#endregion INTERFAZ IOrgnagerExtension

		#region HELPERS
		public string GetInstallPath()
		{
			// Once a path has been found, later calls return it without touching the registry,
			// _strName or _strVersion.
			if (_installPath != null)
				return _installPath;
			
			// x64 marks a hit on the native 64-bit key, whose install folder comes from the fixed
			// path constant instead of the registry.
			bool x64 = false;

			RegistryKey key = null;
			try
			{
				// get registry entry
				try
				{
					Office.Log("Checking if Microsoft Office 2016/19/21/365 16.0 (32 Bit) is available...");
					key = Registry.LocalMachine.OpenSubKey(_installationPathRegistryEntryNameWord16);
					if (key == null)
					{
						Office.Log("Microsoft Office 2016/19/21/365 16.0 (32 Bit) is not available.");

						Office.Log("Checking if Microsoft Office 2016/19/21/365 16.0 (64 Bit) is available...");
						key = Registry.LocalMachine.OpenSubKey(_registryEntryNameWord16_64);
						
						if (key != null)
						{
							// The native key is kept only if WINWORD.EXE exists in the fixed
							// folder; otherwise key is cleared and the search falls through to the
							// next older version.
							if (System.IO.File.Exists(_installDirWord16_64 + @"/WINWORD.EXE"))
								x64 = true;
							else
								key = null;
						}
					}
				}
				catch (System.Exception ex)
				{
					Office.LogError("MSOfficeInfo.GetInstallPath", ex);
				}

				if (key != null)
				{
					if (x64)
						_installPath = _installDirWord16_64;
					else
					{
						// The InstallRoot Path value is cut at its last backslash. For example,
						// C:\Office\Root\Office16\ becomes C:\Office\Root\Office16, dropping only
						// the trailing separator.
						_installPath = (string)key.GetValue(@"Path");
						_installPath = _installPath.Substring(0, _installPath.LastIndexOf('\\'));
					}
					// The 64-bit suffix goes only into the display name; the version string is the
					// same for both builds.
					_strName = NAME_OFF_2016 + (x64 ? " (64 Bit)" : "");
					_strVersion = VERS_OFF_2016;
					Office.Log(_strName + " " + _strVersion + " is available.");
				}
				else
				{
					// get registry entry
					try
					{
						Office.Log("Microsoft Office 2016/19/21/365 16.0 (64 Bit) is not available.");

						// This is reached only when no 16.0 installation matched, and 15.0 repeats
						// the same two-stage lookup.
						Office.Log("Checking if Microsoft Office 2013 15.0 (32 Bit) is available...");
						key = Registry.LocalMachine.OpenSubKey(_installationPathRegistryEntryNameWord15);
						if (key == null)
						{
							Office.Log("Microsoft Office 2013 15.0 (32 Bit) is not available.");

							Office.Log("Checking if Microsoft Office 2013 15.0 (64 Bit) is available...");
							key = Registry.LocalMachine.OpenSubKey(_registryEntryNameWord15_64);

							if (key != null)
							{
								if (System.IO.File.Exists(_installDirWord15_64 + @"/WINWORD.EXE"))
									x64 = true;
								else
									key = null;
							}
						}
					}
					catch (System.Exception ex)
					{
						Office.LogError("MSOfficeInfo.GetInstallPath", ex);
					}

					if (key != null)
					{
						if (x64)
							_installPath = _installDirWord15_64;
						else
						{
							_installPath = (string)key.GetValue(@"Path");
							_installPath = _installPath.Substring(0, _installPath.LastIndexOf('\\'));
						}
						_strName = NAME_OFF_2013 + (x64 ? " (64 Bit)" : "");
						_strVersion = VERS_OFF_2013;
						Office.Log(_strName + " " + _strVersion + " is available.");
					}
					else
					{
						// get registry entry
						try
						{
							Office.Log("Microsoft Office 2013 15.0 (32 Bit) is not available.");

							Office.Log("Checking if Microsoft Office 2010 14.0 (32 Bit) is available...");
							// 14.0 is the last version tried. If it also fails, _installPath stays
							// null and the method returns null, which init reports as no
							// installation.
							key = Registry.LocalMachine.OpenSubKey(_installationPathRegistryEntryNameWord14);
							if (key == null)
							{
								Office.Log("Not available.");

								Office.Log("Checking if Microsoft Office 2013 15.0 (64 Bit) is available...");
								key = Registry.LocalMachine.OpenSubKey(_registryEntryNameWord14_64);

								if (key != null)
								{
									if (System.IO.File.Exists(_installDirWord14_64 + @"/WINWORD.EXE"))
										x64 = true;
									else
										key = null;
								}
							}
						}
						catch (System.Exception ex)
						{
							Office.LogError("MSOfficeInfo.GetInstallPath", ex);
						}

						if (key != null)
						{
							if (x64)
							{
								if (System.IO.File.Exists(_installDirWord14_64 + @"/WINWORD.EXE"))
									_installPath = _installDirWord14_64;
								else
								{
									key = null;
									Office.Log("Microsoft Office 2010 14.0 (64 Bit) is not available.");
								}
							}
							else
							{
								_installPath = (string)key.GetValue(@"Path");
								_installPath = _installPath.Substring(0, _installPath.LastIndexOf('\\'));
							}
							_strName = NAME_OFF_2010 + (x64 ? " (64 Bit)" : "");
							_strVersion = VERS_OFF_2010;
							Office.Log(_strName + " " + _strVersion + " is available.");
						}
						else
							Office.Log("Microsoft Office 2010 14.0 (64 Bit) is not available.");
					}
				}
			}
			catch (System.Exception ex)
			{
				// Errors outside the inner tries are only logged, so the caller sees whatever
				// _installPath held when the failure happened.
				Office.LogError("MSOfficeInfo.GetInstallPath", ex);
			}

			return _installPath;
		}

		/// <summary>
		/// Unlike the static _installPath, this cache belongs to each instance.
		/// </summary>
		private string _specialTplInfoPath = null;

		protected string GetSpecialTplInfoPath()
		{
			if (_specialTplInfoPath != null)
				return _specialTplInfoPath;

			if (_bCompatible == true)
			{
				RegistryKey key = null;
				try
				{
					try
					{
						// Providers are tried newest first, 16.0, then 15.0, then 14.0; once one
						// key opens, no older key is read.
						key = Registry.LocalMachine.OpenSubKey(_regKeyTplProvider16);
					}
					catch (System.Exception ex)
					{
						Office.LogError("MSOfficeInfo.GetSpecialTplInfoPath", ex);
					}
					if (key != null)
					{
						// For example, a ServiceURL of a\b\c yields a\b. A missing ServiceURL
						// value makes the Substring call throw, which the outer catch logs, so
						// null is returned.
						_specialTplInfoPath = (string)key.GetValue(_regServiceURL);
						// The cut index is taken from the ServiceURL string itself.
						_specialTplInfoPath = _specialTplInfoPath.Substring(0, _specialTplInfoPath.LastIndexOf("\\"));
					}
					else
					{
						try
						{
							key = Registry.LocalMachine.OpenSubKey(_regKeyTplProvider15);
						}
						catch (System.Exception ex)
						{
							Office.LogError("MSOfficeInfo.GetSpecialTplInfoPath", ex);
						}
						if (key != null)
						{
							_specialTplInfoPath = (string)key.GetValue(_regServiceURL);
							_specialTplInfoPath = _specialTplInfoPath.Substring(0, _specialTplInfoPath.LastIndexOf("\\"));
						}
						else
						{
							try
							{
								key = Registry.LocalMachine.OpenSubKey(_regKeyTplProvider14);
							}
							catch (System.Exception ex)
							{
								Office.LogError("MSOfficeInfo.GetSpecialTplInfoPath", ex);
							}
							if (key != null)
							{
								_specialTplInfoPath = (string)key.GetValue(_regServiceURL);
								_specialTplInfoPath = _specialTplInfoPath.Substring(0, _specialTplInfoPath.LastIndexOf("\\"));
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					Office.LogError("MSOfficeInfo.GetSpecialTplInfoPath", ex);
				}
			}

			return _specialTplInfoPath;
		}

		#endregion HELPERS
	}
}
