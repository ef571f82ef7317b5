/*
 * Hosts the add-in inside Revit. At startup it adds a ribbon button that runs LaunchCommand, opens
 * a named-pipe service keyed by the Revit process id, and subscribes the subclass's idling and
 * view-activation handlers. Shutdown closes the host and removes those subscriptions. The
 * constructor stores button, ribbon and registry settings and resolves AppPath into static fields,
 * so Launch depends on a subclass having been constructed first. Launch starts the external
 * program with the process id and version on its command line. Static members such as AppName and
 * ShowTaskMessage are shared by the rest of the add-in.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Microsoft.Win32;
using VALVITRA.GlobalsForRevit;

namespace SelveNia.Adapter.R2022
{
    public abstract class AppBase : IExternalApplication
    {
        /// <summary>
        /// The add-in runs inside the Revit process, so the current process id is Revit's. It forms
        /// the pipe base address and is passed on the launched program's command line.
        /// </summary>
        public static readonly int RevitProcessId = GetRevitProcessId();
        
        private const string AppRegistryKeyValue = "Path";
        private const string RevitProcessIdArgumentPrefix = "pid=";
        /// <summary>
        /// The leading space separates it from the process id argument; with process id 1234 the
        /// arguments are "pid=1234 revitv=2022".
        /// </summary>
        private const string RevitVersionArgument = " revitv=2022";
        
        /// <summary>
        /// These are set in the constructor and are static so the static GetAppPath and Launch can
        /// read them.
        /// </summary>
        private static string _appRegistryKeyName;
        private static string _appRegistryWow6432NodeKeyName;
        private static string _devProjectName;
        private static string _appExe;
        
        /// <summary>
        /// Resolved by GetAppPath on each construction. It is empty when no location is found, in
        /// which case Launch combines the executable name with an empty folder.
        /// </summary>
        public static string AppPath;
        
        private readonly string _serviceEndpoint;
        private readonly string _ribbonTabName;
        private readonly string _ribbonPanelName;
        private readonly string _buttonName;
        private readonly string _buttonDescription;
        private readonly Assembly _revitPluginAssembly;
        private readonly string _buttonImageRelativePath;
        private readonly string _buttonToolTip;
        private readonly string _toolTipImageRelativePath;
        
        public static string AppName { get; private set; }
        public static string CurrentProjectGUID;
        public static string CurrentMaterials;
        
        public static List<ValvitraEle> matList;
        
        public static List<String> stringMatList;
        
        public UIApplication UIApplication;
        
        private ServiceHost Host { get; set; }

        protected abstract void OnIdling(object sender, IdlingEventArgs e);

        protected abstract void OnViewActivated(object sender, ViewActivatedEventArgs e);

        protected AppBase(string serviceEndpoint, Assembly revitPluginAssembly, string buttonName, string buttonDescription, string ribbonTabName, string ribbonPanelName, string buttonImageRelativePath, string buttonToolTip, string toolTipImageRelativePath, string appName, string appExe, string appManufacturer, string devProjectName)
        {
            _serviceEndpoint = serviceEndpoint;
            _ribbonTabName = ribbonTabName;
            _ribbonPanelName = ribbonPanelName;
            _buttonName = buttonName;
            _buttonDescription = buttonDescription;
            _revitPluginAssembly = revitPluginAssembly;
            _buttonImageRelativePath = buttonImageRelativePath;
            _buttonToolTip = buttonToolTip;
            _toolTipImageRelativePath = toolTipImageRelativePath;
            AppName = appName;
            _devProjectName = devProjectName;
            // Keys take the form HKEY_LOCAL_MACHINE\SOFTWARE\<manufacturer>\<appName>, with a
            // Wow6432Node variant for 32-bit registrations.
            _appRegistryKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\" + appManufacturer + @"\" + AppName;
            _appRegistryWow6432NodeKeyName = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\" + appManufacturer + @"\" + AppName;
            _appExe = appExe;
            // This must stay last: GetAppPath reads the registry key names and the dev project
            // name assigned above.
            AppPath = GetAppPath();
        }
        
        /// <summary>
        /// Runs in order: ribbon, then service host, then event subscriptions; if Host.Open throws,
        /// the handlers are never attached.
        /// </summary>
        public virtual Result OnStartup(UIControlledApplication revitInstance)
        {
            CreateRibbonPanels(revitInstance);
            
            Host = CreateServiceHost();
            Host.Open();
            
            revitInstance.Idling += OnIdling;
            revitInstance.ViewActivated += OnViewActivated;
                        
            return Result.Succeeded;
        }

        /// <summary>
        /// Closes the pipe host and detaches the handlers attached in OnStartup, relying on
        /// OnStartup having set Host.
        /// </summary>
        public Result OnShutdown(UIControlledApplication a)
        {
            Host.Close();
            a.Idling -= OnIdling;
            a.ViewActivated -= OnViewActivated;
            return Result.Succeeded;
        }
        
        /// <summary>
        /// Builds a text block of the exception type name, message and stack trace, separated by
        /// blank lines, for display to the user.
        /// </summary>
        protected static string WrapExceptionForUserMessage(Exception ex)
        {
            return "Exception: " + ex.GetType().Name + "\n\n" + ex.Message + "\n\n" + ex.StackTrace;
        }
        
        private ServiceHost CreateServiceHost()
        {
            var host = new ServiceHost(typeof(Communication.VALVITRARevitConnector), new Uri("net.pipe://localhost/" + RevitProcessId));
            host.AddServiceEndpoint(typeof(Services.Communications.IRevitConnector), new NetNamedPipeBinding(), _serviceEndpoint);

            host.Faulted += delegate { };
            host.Closed += delegate { };
            host.Opened += delegate { };
            
            return host;
        }
        
        /// <summary>
        /// Uses an exact, case-sensitive name comparison against the panels already on the tab.
        /// </summary>
        private bool IsPanelTitleUsed(string panelTitle, string tabName, UIControlledApplication app)
        {
            foreach (RibbonPanel r in app.GetRibbonPanels(tabName))
            {
                if (r.Name.Equals(panelTitle))
                    return true;
            }

            return false;
        }
        
        private void CreateRibbonPanels(UIControlledApplication app)
        {
            RibbonPanel ribbonPanel = null;

            // CreateRibbonTab throws when the tab already exists; the exception is swallowed so
            // the existing tab is used.
            try
            {
                app.CreateRibbonTab(_ribbonTabName);
            }
            catch (Exception)
            {
                //tab already exists
            }

            if (!IsPanelTitleUsed(_ribbonPanelName, _ribbonTabName, app))
            {
                ribbonPanel = app.CreateRibbonPanel(_ribbonTabName, _ribbonPanelName);
            }
            else
            {
                // Reuses the panel found by name so no second panel with the same title is
                // created.
                ribbonPanel = app.GetRibbonPanels(_ribbonTabName).FirstOrDefault(panel => panel.Name.Equals(_ribbonPanelName, StringComparison.OrdinalIgnoreCase));
            }
            
            // The button points at LaunchCommand's assembly and full type name, so clicking it
            // makes Revit run LaunchCommand.Execute. If the added item is not a PushButton, no
            // images or tooltip are set.
            var pushButton = ribbonPanel.AddItem(new PushButtonData(_buttonName, _buttonDescription, typeof(LaunchCommand).Assembly.Location, typeof(LaunchCommand).FullName)) as PushButton;

            if (pushButton == null)
                return;
            
            // A missing resource leaves the image unset rather than failing startup.
            UseImageSource(_revitPluginAssembly, _buttonImageRelativePath, (image => pushButton.LargeImage = image));
            pushButton.ToolTip =_buttonToolTip;
            UseImageSource(_revitPluginAssembly, _toolTipImageRelativePath, (image => pushButton.ToolTipImage = image));
        }
                
        /// <summary>
        /// Looks up an embedded resource and hands the decoded bitmap to useAction. It returns
        /// without calling useAction when the resource name or its stream is not found.
        /// </summary>
        private static void UseImageSource(Assembly assembly, string relativeFileName, Action<ImageSource> useAction)
        {
            var fullResourcePath = GetResourcePath(assembly, relativeFileName);

            if (fullResourcePath == null)
                return;

            var stream = assembly.GetManifestResourceStream(fullResourcePath);

            if (stream == null)
                return;

            using (stream)
            {
                var imageSource = new BitmapImage();
                imageSource.BeginInit();
                imageSource.StreamSource = stream;
                // The image is decoded at EndInit, before the stream is disposed.
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.EndInit();
                useAction(imageSource);
            }
        }
        
        /// <summary>
        /// Manifest resource names use dots as separators, so "Images\Button.png" becomes
        /// "Images.Button.png" and matches a name such as "Plugin.Images.Button.png". The first
        /// name ending with that text wins; the result is null when none does.
        /// </summary>
        private static string GetResourcePath(Assembly assembly, string relativeFileName)
        {
            var endsWith = relativeFileName.Replace(@"\", ".");
            return assembly.GetManifestResourceNames().FirstOrDefault(x => x.EndsWith(endsWith));
        }
        
        /// <summary>
        /// Standardizing the quick message from the plugin.
        /// </summary>
        /// <param name="mainInstruction">Sets the instruction prominently in the dialog.</param>
        /// <param name="mainContent">Sets the main content text.</param>
        /// <param name="expandedContent">Sets expanded content text.</param>
        public static TaskDialogResult ShowTaskMessage(string mainInstruction, string mainContent,
            string expandedContent)
        {
            // The dialog is titled with AppName and offers only a Close button; the returned value
            // is the button used to close it.
            var newTask = new TaskDialog(AppName)
            {
                MainInstruction = mainInstruction,
                MainContent = mainContent,
                ExpandedContent = expandedContent,
                CommonButtons = TaskDialogCommonButtons.Close
            };
            return newTask.Show();
        }
        
        /// <summary>
        /// Tries in order: the Path value under the Wow6432Node key, the same value under the
        /// native key, a published bundle folder under the common application data folder, then a
        /// development folder. A non-null Wow6432Node value, even a blank one, stops the native key
        /// from being read; blank results fall through to the folder checks.
        /// </summary>
        private static string GetAppPath()
        {
            var path =
                Registry.GetValue(_appRegistryWow6432NodeKeyName, AppRegistryKeyValue, null) as string ??
                Registry.GetValue(_appRegistryKeyName, AppRegistryKeyValue, null) as string;

            if (!string.IsNullOrWhiteSpace(path))
                return path;

            var publishedPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), 
                @"Autodesk\ApplicationPlugins\USGREVIT.bundle\Contents\Resources\Gui");

            if (Directory.Exists(publishedPath))
                return publishedPath;

            // Development fallback: go three levels above the working directory, then into the dev
            // project's bin\Debug. With working directory C:\a\b\c\d the result is
            // C:\a\<project>\bin\Debug.
            var currentDir = new DirectoryInfo(Environment.CurrentDirectory);

            if (currentDir.Parent?.Parent?.Parent != null)
                return Path.Combine(currentDir.Parent.Parent.Parent.FullName, _devProjectName, "bin", "Debug");

            // Empty when the working directory has fewer than three parent levels.
            return string.Empty;
        }
        
        /// <summary>
        /// Disposes only the Process object; the int id is read before disposal.
        /// </summary>
        private static int GetRevitProcessId()
        {
            using (var currentProcess = Process.GetCurrentProcess())
            {
                return currentProcess.Id;
            }
        }
        
        /// <summary>
        /// Starts the external program from AppPath, using AppPath as the working directory;
        /// UseShellExecute false runs the file directly. The constructor must have set AppPath and
        /// the executable name. LaunchCommand keeps the returned Process to check whether it is
        /// still running.
        /// </summary>
        public static Process Launch()
        {
            var exe = Path.Combine(AppPath, _appExe);
            var startInfo = new ProcessStartInfo
            {
                Arguments = $@"{RevitProcessIdArgumentPrefix}{RevitProcessId}{RevitVersionArgument}",
                FileName = exe,
                WorkingDirectory = AppPath,
                UseShellExecute = false
            }; 

            return Process.Start(startInfo);
        }
    }
}
