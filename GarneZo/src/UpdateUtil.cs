/*
 * Detects installed Windows Installer products by upgrade code, receives an update package in
 * chunks, checks its CRC and installs it silently while reporting installer progress. CheckProduct
 * records what is installed into the update registry, and CleanUpRegistry drops entries whose
 * product is gone. WriteMsiFile sets _currentUpdateProject, and CheckMsiFile, InstallMsiFile and
 * CleanUp build their package path from it, so a chunk must be written before those are called.
 * The usual order is CheckProduct, then WriteMsiFile for chunk 0 and the following chunks, then
 * CheckMsiFile, then InstallMsiFile. During installation ActionStartHandler queues state snapshots
 * that a caller drains with GetUpdateProgressState.
 */
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.ServiceProcess;
namespace GarneZo
{
    /// <summary>
    /// Helper class for performing auto updates.
    /// </summary>
    public class UpdateUtil
    {

        #region Variables
        /// <summary>
        /// Receives every log line; its Dir is also the base directory whose per-upgrade-code
        /// subfolders CleanUpRegistry deletes.
        /// </summary>
        private UpdateLogger _updateLogger;
        /// <summary>
        /// Latest installer state, set by ActionStartHandler and replaced by an empty UpdateState
        /// once InstallMsiFile finishes; null until either happens, so GetUpdateState returns ""
        /// before that.
        /// </summary>
        private UpdateState _updateState;
        /// <summary>
        /// Passed to every UpdateRegistry call (GetInstance, GetConfigDir, Save, Refresh) to pick
        /// which registry instance and config directory are used.
        /// </summary>
        private bool _userCtx;
        /// <summary>
        /// Project of the package being transferred; set only by WriteMsiFile, and read without a
        /// null check by CleanUp, CheckMsiFile and InstallMsiFile, which makes a prior WriteMsiFile
        /// call a precondition.
        /// </summary>
        private UpdateProject _currentUpdateProject = null;
        #endregion
        #region DLL imports
        /// <summary>
        /// Native call; InstallMsiFile reaches it through FlushMemory after an install.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "SetProcessWorkingSetSize", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minimumWorkingSetSize, int maximumWorkingSetSize);
        #endregion
        /// <summary>
        /// Only stores its arguments; nothing is read from the registry or disk until a method is
        /// called.
        /// </summary>
        public UpdateUtil(UpdateLogger updateLogger, bool userCtx)
        {
            _updateLogger = updateLogger;
            _userCtx = userCtx;
        }

        public string GetUpdateState()
        {
            string xmlText = "";
            if (_updateState != null)
            {
                xmlText = _updateState.GetXmlText();
            }
            return xmlText;
        }

        /// <summary>
        /// FIFO queue of state changes: ActionStartHandler appends at the end and
        /// GetUpdateProgressState removes from the front.
        /// </summary>
        private List<UpdateState> _updateProgressStates = new List<UpdateState>();
        private int[] fields = new int[4];

        /// <summary>
        /// Hands out one queued snapshot per call, oldest first, and returns "" once the queue is
        /// empty. For example, after three action starts, three calls return them in order and the
        /// fourth returns "", so a poller can loop until it gets "".
        /// </summary>
        public string GetUpdateProgressState()
        {
            if (_updateProgressStates.Count > 0)
            {
                UpdateState updateState = _updateProgressStates[0];
                _updateProgressStates.RemoveAt(0);
                return updateState.GetXmlText();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the first installed product related to the upgrade code, or null when there is
        /// none or when any step throws; the exception is only logged. If several related products
        /// exist, only the one the enumerator yields first is used.
        /// </summary>
        public ProductInstallation GetMsiProduct(string upgradeGuid)
        {
            ProductInstallation productInstallation = null;
            try
            {
                _updateLogger.Log("UpgradeGuid: " + upgradeGuid);
                // The lookup wants a braced GUID, so "ABC" becomes "{ABC}", while a code that
                // already starts with "{" is left unchanged. A null code throws here and ends up
                // as a null result through the catch below.
                if (!upgradeGuid.StartsWith("{"))
                {
                    upgradeGuid = "{" + upgradeGuid + "}";
                    _updateLogger.Log("New UpgradeGuid: " + upgradeGuid);
                }
                var prods = ProductInstallation.GetRelatedProducts(upgradeGuid);
                _updateLogger.Log("Prods: " + prods);
                if (prods != null)
                {
                    var prodEnum = prods.GetEnumerator();
                    _updateLogger.Log("ProdEnum: " + prodEnum);
                    if (prodEnum != null && prodEnum.MoveNext())
                    {
                        productInstallation = prodEnum.Current;
                        _updateLogger.Log("ProdInst: ProductCode: " + productInstallation.ProductCode);
                        _updateLogger.Log("ProdInst: InstallDate: " + productInstallation.InstallDate);
                        _updateLogger.Log("ProdInst: ProductName: " + productInstallation.ProductName);
                        _updateLogger.Log("ProdInst: ProductVersion: " + productInstallation.ProductVersion);
                        _updateLogger.Log("ProdInst: Publisher: " + productInstallation.Publisher);
                    }
                }
            }
            catch (Exception ex)
            {
                _updateLogger.Log("Exception getting msi product: " + ex.Message);
            }
            return productInstallation;
        }
        /// <summary>
        /// Strips every brace, so "{ABC}" becomes "ABC"; null is returned unchanged.
        /// </summary>
        private string RemoveBrackets(string bracketGuid)
        {
            if (bracketGuid != null)
            {
                bracketGuid = bracketGuid.Replace("{", "").Replace("}", "");
            }
            return bracketGuid;
        }
        /// <summary>
        /// Returns true for null or empty input. Otherwise the name must contain no character that
        /// is invalid in a file name (which includes the directory separators) and must not consist
        /// only of spaces and dots: ".." trims to "" and is rejected, "a\\b" is rejected for its
        /// separator, "ABC" is accepted.
        /// </summary>
        private static bool IsPathSegment(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }
            return name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.Trim().TrimEnd('.').Length > 0;
        }
        /// <summary>
        /// Adds braces only to a non-empty string that does not start with "{": "ABC" becomes
        /// "{ABC}", while "{ABC}", "" and null come back unchanged.
        /// </summary>
        private string AddBrackets(string guidWithoutBrackets)
        {
            if (guidWithoutBrackets != null && guidWithoutBrackets.Length > 0 && !"{".Equals(guidWithoutBrackets.Substring(0, 1)))
            {
                guidWithoutBrackets = "{" + guidWithoutBrackets + "}";
            }
            return guidWithoutBrackets;
        }

        /// <summary>
        /// Removes every registry project whose upgrade code no longer resolves to an installed
        /// product with a name, deletes that project's folder under the logger directory, and saves
        /// the registry once at the end if anything was removed. Returns whether anything was
        /// removed; an exception stops the pass, is logged, and skips the save.
        /// </summary>
        public bool CleanUpRegistry()
        {
            _updateLogger.Log("Clean up registry...");
            UpdateRegistry updateRegistry = UpdateRegistry.GetInstance(_userCtx);
            var hasChanged = false;
            try
            {
                if (updateRegistry.UpdateProjectSet != null && updateRegistry.UpdateProjectSet.UpdateProjects != null)
                {
                    foreach (var updateProject in updateRegistry.UpdateProjectSet.UpdateProjects)
                    {
                        ProductInstallation productInstallation = null;
                        try
                        {
                            // The stored code may lack braces, so they are added before the
                            // lookup.
                            productInstallation = GetMsiProduct(AddBrackets(updateProject.ProductUpgradeCode));
                        }
                        catch (Exception ex)
                        {
                            _updateLogger.Log("Exception getting product '" + updateProject.ProductUpgradeCode + "': " + ex.Message);
                        }
                        finally
                        {
                            RemoveBrackets(updateProject.ProductUpgradeCode);
                        }
                        // A failed lookup and a product without a name are both treated as not
                        // installed.
                        if (productInstallation == null || string.IsNullOrEmpty(productInstallation.ProductName))
                        {
                            // Replaces the project list on the registry instance with the result
                            // of removing this upgrade code.
                            UpdateRegistry.GetInstance(_userCtx).UpdateProjectSet.UpdateProjects = UpdateRegistry.GetInstance(_userCtx).UpdateProjectSet.Remove(updateProject.ProductUpgradeCode);
                            _updateLogger.Log("Product '" + updateProject.ProductUpgradeCode + "' not installed anymore. Removed from registry.");
                            // The folder sits under the logger's Dir and not under
                            // UpdateRegistry.GetConfigDir; forward slashes are turned into the
                            // platform separator.
                            String configDir = (_updateLogger.Dir + "/" + updateProject.ProductUpgradeCode).Replace('/', Path.DirectorySeparatorChar);
                            // The explicit empty check matters because IsPathSegment accepts an
                            // empty string, and an empty code would make configDir the logger
                            // directory itself, which would then be deleted recursively.
                            if (!string.IsNullOrEmpty(updateProject.ProductUpgradeCode) && IsPathSegment(updateProject.ProductUpgradeCode) && Directory.Exists(configDir))
                            {
                                Directory.Delete(configDir, true);
                                _updateLogger.Log("Directory '" + configDir + "' removed from system.");
                            }
                            if (!hasChanged)
                            {
                                hasChanged = true;
                            }
                        }
                    }
                }
                // The save happens once after the loop, not once per removed project.
                if (hasChanged)
                {
                    UpdateRegistry.GetInstance(_userCtx).Save(_userCtx);
                    _updateLogger.Log("Registry cleaned up successfully.");
                }
                else
                {
                    _updateLogger.Log("Nothing to clean up.");
                }
            }
            catch (Exception ex)
            {
                _updateLogger.Log("CleanUpRegistry: " + ex.Message);
            }
            return hasChanged;
        }

        /// <summary>
        /// Deletes the files matching pattern (for example "*.msi") in the current project's config
        /// directory. Any exception stops the deletion and is only logged.
        /// </summary>
        private bool CleanUp(String pattern)
        {
            //delete all files within configDir {UpgradeGuid} folder
            //extension = msi/msp
            String deleteDir = (UpdateRegistry.GetConfigDir(_userCtx) + "/" + _currentUpdateProject.ProductUpgradeCode).Replace('/', System.IO.Path.DirectorySeparatorChar);
            bool deleted = false;
            try
            {
                if (Directory.Exists(deleteDir))
                {
                    var allFiles = Directory.GetFiles(deleteDir, pattern);
                    foreach (var filePath in allFiles)
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch (Exception ex)
            {
                _updateLogger.Log("CleanUp: " + ex.Message);
            }
            return deleted;
        }
        /// <summary>
        /// Compares the CRC given in the XML with the CRC32 of the package on disk and deletes the
        /// file on a mismatch, so the transfer has to start again from chunk 0. Returns false when
        /// the XML gives no project or no Crc, on a mismatch, or on any exception. The file path
        /// comes from _currentUpdateProject, not from the XML passed in.
        /// </summary>
        public bool CheckMsiFile(string updateProjectXmlText)
        {
            _updateLogger.Log("Checking msi file...");
            var isMsiFileOk = false;
            try
            {
                UpdateProject updateProjectExpected = UpdateProject.FromXmlText(updateProjectXmlText);
                if (updateProjectExpected != null)
                {
                    var crcExpected = updateProjectExpected.Crc;
                    if (crcExpected != null)
                    {
                        String configDir = (UpdateRegistry.GetConfigDir(_userCtx) + "/" + _currentUpdateProject.ProductUpgradeCode).Replace('/', System.IO.Path.DirectorySeparatorChar);
                        // Must match the naming used in WriteMsiFile and InstallMsiFile: the
                        // product code, or "UnknownProductCode" when empty, plus ".msp" for
                        // patches and ".msi" otherwise.
                        String product = string.IsNullOrEmpty(_currentUpdateProject.ProductCode) ? "UnknownProductCode" : _currentUpdateProject.ProductCode;
                        String filePath = (configDir + "/" + product + (_currentUpdateProject.IsPatch ? ".msp" : ".msi")).Replace('/', System.IO.Path.DirectorySeparatorChar);
                        Crc32File crcFile = new Crc32File();
                        var crcAva = crcFile.GetCRC32(filePath).ToString();
                        // String comparison, so the expected Crc has to be in exactly the text
                        // form that ToString gives for GetCRC32's result.
                        isMsiFileOk = crcExpected.Equals(crcAva);
                        if (!isMsiFileOk)
                        {
                            _updateLogger.Log("Wrong crc checksum, deleting corrupted msi file...");
                            File.Delete(filePath);
                            _updateLogger.Log("Corrupted msi file deleted: " + filePath);
                        }
                        else {
                            _updateLogger.Log("Valid crc checksum.");                        
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _updateLogger.Log("CheckMsiFile: " + ex.Message);
            }
            _updateLogger.Log("Checking msi file completed: " + isMsiFileOk);
            return isMsiFileOk;
        }

        /// <summary>
        /// Appends one chunk to the package file and returns true when the bytes were written.
        /// Passing null XML reuses _currentUpdateProject, so only the first chunk needs the project
        /// description.
        /// </summary>
        public bool WriteMsiFile(string updateProjectXmlText, byte[] bytes, int chunkNo)
        {
            _updateLogger.Log("Writing msi file, chunk " + chunkNo + "...");
            bool written = false;
            UpdateProject updateProject = updateProjectXmlText == null ? _currentUpdateProject : UpdateProject.FromXmlText(updateProjectXmlText);
            // Each code becomes a path part below the config directory, so a code that is not a
            // single file name is rejected. Empty codes pass: an empty ProductCode becomes
            // "UnknownProductCode" below.
            if (updateProject == null || !IsPathSegment(updateProject.ProductUpgradeCode) || !IsPathSegment(updateProject.ProductCode))
            {
                _updateLogger.Log("Invalid product code, msi file not written.");
                return false;
            }
            // Set before the write is attempted, so later calls use this project even if this
            // chunk fails.
            _currentUpdateProject = updateProject;
            var auType = _currentUpdateProject.IsPatch ? "MSP" : "MSI";
            try
            {
                String configDir = (UpdateRegistry.GetConfigDir(_userCtx) + "/" + _currentUpdateProject.ProductUpgradeCode).Replace('/', System.IO.Path.DirectorySeparatorChar);
                if (!Directory.Exists(configDir))
                {
                    Directory.CreateDirectory(configDir);
                }
                String product = string.IsNullOrEmpty(_currentUpdateProject.ProductCode) ? "UnknownProductCode" : _currentUpdateProject.ProductCode;
                String filePath = (configDir + "/" + product + (_currentUpdateProject.IsPatch ? ".msp" : ".msi")).Replace('/', System.IO.Path.DirectorySeparatorChar);
                // Chunk 0 starts a new file: it deletes any existing file at this path and every
                // file with the same extension in the folder. All other chunks are appended in the
                // order the calls arrive; chunkNo is not used to position them.
                if (chunkNo == 0)
                {
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }
                    CleanUp(_currentUpdateProject.IsPatch ? "*.msp" : "*.msi");
                }
                // FileMode.Append creates the file when it is missing; a null bytes array throws
                // and is reported as false through the catch.
                using (Stream fs = new FileStream(filePath, FileMode.Append))
                {
                    fs.Write(bytes, 0, bytes.Length);
                }
                written = true;
            }
            catch (Exception ex)
            {
                _updateLogger.Log("Error writing " + auType + " file: " + ex.Message);
            }
            _updateLogger.Log("Writing msi file, chunk " + chunkNo + " completed: " + written);
            return written;
        }

        /// <summary>
        /// Fills the parsed project with code, name, version and install date from the installed
        /// product, merges it into the update registry with Refresh, and returns the registry XML
        /// after the merge. Nothing here is inside a try block, so XML that parses to null makes
        /// the next line throw to the caller.
        /// </summary>
        public string CheckProduct(string updateProjectXmlText)
        {
            _updateLogger.Log("Checking product...");
            _updateLogger.Log(updateProjectXmlText);
            UpdateProject updateProject = UpdateProject.FromXmlText(updateProjectXmlText);
            //load product information from registry
            if (!string.IsNullOrEmpty(updateProject.ProductUpgradeCode))
            {
                ProductInstallation productInstallation = GetMsiProduct(updateProject.ProductUpgradeCode);
                if (productInstallation != null)
                {
                    // The product code is stored without braces, the form the package file names
                    // use.
                    updateProject.ProductCode = RemoveBrackets(productInstallation.ProductCode);
                    _updateLogger.Log("Product Code: " + updateProject.ProductCode);
                    updateProject.Name = productInstallation.ProductName;
                    _updateLogger.Log("Product Name: " + updateProject.Name);
                    Version version = productInstallation.ProductVersion;
                    // The version is only copied when Windows Installer reports one; otherwise the
                    // value from the XML stays.
                    if (version != null)
                    {
                        updateProject.Version = version.ToString();
                        _updateLogger.Log("Product Version: " + updateProject.Version);
                    }
                    DateTime installDate = productInstallation.InstallDate;
                    updateProject.InstallDate = installDate;
                    _updateLogger.Log("Installation Date: " + updateProject.InstallDate);
                }
            }
            var updateRegXmlText = UpdateRegistry.GetInstance(_userCtx).GetXmlText();
            _updateLogger.Log("Update registry before: " + updateRegXmlText);
            UpdateRegistry.GetInstance(_userCtx).Refresh(updateProject, _userCtx);
            updateRegXmlText = UpdateRegistry.GetInstance(_userCtx).GetXmlText();
            _updateLogger.Log("Update registry after: " + updateRegXmlText);
            _updateLogger.Log("Checking product completed.");
            return updateRegXmlText;
        }

        /// <summary>
        /// Only for projects whose Name starts with the constant prefix: it kills the named
        /// process, stops each listed service (waiting up to 5000 ms each), then kills each listed
        /// executable. Returns false for null or for other projects; otherwise success holds the
        /// outcome of the last step tried. InstallMsiFile ignores the result.
        /// </summary>
        private bool PrepareInstall(UpdateProject updateProject)
        {
            if (updateProject == null)
            {
                return false;
            }
            const string PRODUCT_VIP = "VIP Enterprise Edition";
            String iisExpressProcessName = "iisexpress";
            //kill iisexpress
            _updateLogger.Log(PRODUCT_VIP + " preparation: kill " + iisExpressProcessName + "...");
            bool isVipInstall = updateProject.Name != null && updateProject.Name.StartsWith(PRODUCT_VIP);
            if (isVipInstall)
            {
                bool success = false;
                try
                {
                    Process[] processes = Process.GetProcessesByName(iisExpressProcessName);
                    foreach (Process process in processes)
                    {
                        // Kill throws if the process has already exited or access is denied; the
                        // catch then logs the error and skips the remaining processes of that
                        // name.
                        process.Kill();
                        _updateLogger.Log(PRODUCT_VIP + " preparation: " + iisExpressProcessName + " killed successfully.");
                    }
                    success = true;
                }
                catch (Exception ex)
                {
                    _updateLogger.Log(PRODUCT_VIP + " preparation: kill " + iisExpressProcessName + ": " + ex.Message);
                    success = false;
                }
                //stop service if exists
                String[] services = new String[] { "VipController", "VipAppService", "VipCompassService", "VipEsService", "VipMsgService" };
                foreach (String service in services)
                {
                    try
                    {
                        // StopService catches errors from the stop and from the wait itself, so
                        // those do not reach this catch.
                        StopService(service, 5000);
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        _updateLogger.Log(PRODUCT_VIP + " preparation: stop '" + service + ".exe': " + ex.Message);
                        success = false;
                    }
                }
                //kill any remaining VIP related processes
                String[] executables = new String[] { "VipWebAppServer", "VipWebCompassServer", "VipWebEsServer", "VipWebMsgLifeServer", "autoconfig", "autodetect", "categorize", "controller", "normalize", "ccmexec" };
                foreach (String executable in executables)
                {
                    try
                    {
                        Process[] processes = Process.GetProcessesByName(executable);
                        foreach (Process process in processes)
                        {
                            process.Kill();
                            _updateLogger.Log(PRODUCT_VIP + " preparation: '" + executable + ".exe' killed successfully.");
                        }
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        _updateLogger.Log(PRODUCT_VIP + " preparation: kill '" + executable + ".exe': " + ex.Message);
                        success = false;
                    }
                }
                _updateLogger.Log(PRODUCT_VIP + " preparation: Remaining executables killed.");
                return success;
            }
            return false;
        }
        /// <summary>
        /// Asks the service to stop and waits up to the timeout for the Stopped status. A missing
        /// service, one that cannot be stopped, or a wait that times out raises an exception that
        /// is logged and not rethrown.
        /// </summary>
        private void StopService(string serviceName, int timeoutMilliseconds)
        {
            ServiceController service = new ServiceController(serviceName);
            try
            {
                TimeSpan timeout = TimeSpan.FromMilliseconds(timeoutMilliseconds);

                service.Stop();
                service.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
            }
            catch (Exception ex)
            {
                _updateLogger.Log("Could not stop service: " + ex.Message);
            }
        }
        /// <summary>
        /// Installs the package written by WriteMsiFile with the UpdateArgs of the parsed XML as
        /// its property string, showing no installer UI while ActionStartHandler receives its
        /// messages. Returns false when the parsed project is null or the file is missing. Only
        /// InstallerException is caught, so other exceptions reach the caller.
        /// </summary>
        public bool InstallMsiFile(string updateProjectXmlText)
        {
            bool isInstalled = false;
            _updateLogger.Log("Install msi file...");
            UpdateProject updateProject = UpdateProject.FromXmlText(updateProjectXmlText);

            // Runs before the null check; PrepareInstall returns false at once for null.
            PrepareInstall(updateProject);

            if (updateProject != null)
            {
                // The path uses _currentUpdateProject from the chunk transfer, while the install
                // arguments below come from updateProject.
                String configDir = (UpdateRegistry.GetConfigDir(_userCtx) + "/" + _currentUpdateProject.ProductUpgradeCode).Replace('/', System.IO.Path.DirectorySeparatorChar);
                String product = string.IsNullOrEmpty(_currentUpdateProject.ProductCode) ? "UnknownProductCode" : _currentUpdateProject.ProductCode;
                var auType = _currentUpdateProject.IsPatch ? "MSP" : "MSI";
                String msiFilePath = (configDir + "/" + product + (_currentUpdateProject.IsPatch ? ".msp" : ".msi")).Replace('/', System.IO.Path.DirectorySeparatorChar);
                _updateLogger.Log("Destination file name: " + msiFilePath);
                if (System.IO.File.Exists(msiFilePath))
                {
                    _updateLogger.Log("Set internal UI to silent...");
                    // Both UI settings apply to the whole process and must be made before
                    // InstallProduct, which runs synchronously and calls the handler for the
                    // message types in the mask.
                    Installer.SetInternalUI(InstallUIOptions.Silent);
                    _updateLogger.Log("Internal UI set to silent.");
                    _updateLogger.Log("Set external UI for callback purposes...");
                    Installer.SetExternalUI(new ExternalUIHandler(ActionStartHandler),
                        InstallLogModes.FatalExit | InstallLogModes.Error | InstallLogModes.Warning
                        | InstallLogModes.User | InstallLogModes.Info | InstallLogModes.FilesInUse | InstallLogModes.ResolveSource
                        | InstallLogModes.OutOfDiskSpace | InstallLogModes.ActionStart | InstallLogModes.ActionData
                        | InstallLogModes.Progress | InstallLogModes.CommonData | InstallLogModes.Verbose
                        | InstallLogModes.Terminate | InstallLogModes.ShowDialog | InstallLogModes.RMFilesInUse
                        );
                    _updateLogger.Log("External UI for callback purposes set.");
                    _updateLogger.Log("Install " + auType +" '" + msiFilePath + "'...");
                    try
                    {
                        Installer.InstallProduct(msiFilePath, updateProject.UpdateArgs);
                        isInstalled = true;
                    }
                    catch (InstallerException ex)
                    {
                        _updateLogger.Log("Installer exception: " + ex.Message);
                        _updateLogger.Log("Error record:");
                        // The error record holds the installer's numeric error and its fields,
                        // which Message alone may not show.
                        _updateLogger.Log(ex.GetErrorRecord().ToString());
                        isInstalled = false;
                    }
                    if (isInstalled)
                    {
                        _updateLogger.Log(auType + " '" + msiFilePath + "' installed.");
                    }
                    else
                    {
                        _updateLogger.Log(auType + " '" + msiFilePath + "' could not be installed");
                    }
                    // After the install, with or without success, memory is collected and the
                    // working set trimmed; the new empty UpdateState clears what GetUpdateState
                    // reports but is not added to the progress queue.
                    FlushMemory(true);
                    _updateState = new UpdateState();
                }
            }
            return isInstalled;
        }

        /// <summary>
        /// External UI callback for each installer message. Messages are logged; FilesInUse,
        /// OutOfDiskSpace, ActionStart and RMFilesInUse also create a new UpdateState with progress
        /// -1. The handler always returns OK, whatever buttons the message offers.
        /// </summary>
        public MessageResult ActionStartHandler(InstallMessage messageType, string message, MessageButtons button, MessageIcon icon, MessageDefaultButton defaultButton)
        {
            UpdateState previousState = _updateState;
            switch (messageType)
            {
                case InstallMessage.FatalExit:
                    _updateLogger.Log("Update fatal exit: " + message);
                    break;
                case InstallMessage.Error:
                    _updateLogger.Log("Update error: " + message);
                    break;
                case InstallMessage.Warning:
                    _updateLogger.Log("Update warning: " + message);
                    break;
                case InstallMessage.User:
                    _updateLogger.Log("Update user message: " + message);
                    break;
                case InstallMessage.Info:
                    _updateLogger.Log("Update info: " + message);
                    break;
                case InstallMessage.FilesInUse:
                    _updateState = new UpdateState(UpdateState.StateType.FilesInUse, message, -1);
                    _updateLogger.Log("Update files in use: " + message);
                    break;
                case InstallMessage.ResolveSource:
                    _updateLogger.Log("Update resolve source: " + message);
                    break;
                case InstallMessage.OutOfDiskSpace:
                    _updateState = new UpdateState(UpdateState.StateType.OutOfDiskSpace, message, -1);
                    _updateLogger.Log("Update out of disk space: " + message);
                    break;
                case InstallMessage.ActionStart:
                    // Keeps the text after the last dot, so "x.y.z" gives "z"; a message with no
                    // dot, or whose only dot is at index 0, creates no state.
                    if (message != null && message.LastIndexOf(".") > 0)
                    {
                        String actionName = message.Substring(message.LastIndexOf(".") + 1);
                        _updateState = new UpdateState(UpdateState.StateType.ActionStart, actionName, -1);
                        _updateLogger.Log("Update action start: " + actionName);
                    }
                    break;
                case InstallMessage.RMFilesInUse:  /* remove files in use */
                    _updateState = new UpdateState(UpdateState.StateType.RMFilesInUse, message, -1);
                    _updateLogger.Log("Update remove files in use: " + message);
                    break;
                //unused:
                case InstallMessage.ActionData:
                case InstallMessage.Progress:
                case InstallMessage.CommonData:
                case InstallMessage.Initialize:
                case InstallMessage.Terminate:
                case InstallMessage.ShowDialog:
                case InstallMessage.InstallStart:
                case InstallMessage.InstallEnd:
                    break;
                default:
                    break;
            }
            // Reference comparison: only the cases above that created a new UpdateState add to the
            // queue, so logged-only messages never appear in it.
            if (_updateState != previousState)
            {
                _updateProgressStates.Add(_updateState);
            }

            return MessageResult.OK;
        }

        /// <summary>
        /// Reads every second ':'-separated field as an integer into up to four slots and fills
        /// unused slots with -1. TryParse sets 0 on failure, so "a: 5: b: x" gives [5, 0, -1, -1].
        /// A null string or more than four value fields throws, and the result is then null.
        /// </summary>
        private int[] ParseProgressString(string progressString)
        {
            int[] values = null;

            try
            {
                values = new int[4];
                int valueIdx = -1;

                String[] fields = progressString.Split(':');
                if (fields != null)
                {
                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (i % 2 != 0)
                        {
                            String field = fields[i].Trim();
                            int fieldValue = -1;
                            Int32.TryParse(field, out fieldValue);
                            values[++valueIdx] = fieldValue;
                        }
                    }
                }
                //fill the fields not read
                while (++valueIdx < values.Length)
                {
                    values[valueIdx] = -1;
                }
            }
            catch (Exception ex)
            {
                _updateLogger.Log("=== Exception parsing progress string: " + ex.Message);
                values = null;
            }
            return values;
        }

        public void FlushMemory(bool gc)
        {
            // Perform a garbage collection to release unreferenced object memory
            if (gc)
            {
                // WaitForPendingFinalizers lets finalizers release what they hold before the
                // working set is trimmed below.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            // Remove all pages from memory of the current process
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                // Passing -1 for both sizes tells Windows to remove as many pages as possible from
                // the process working set; they are paged back in when used again.
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
        }
    }
}
