/*
 * Runs Main twice. The first pass, in the default application domain, creates a child domain that
 * cannot probe the application folder and re-runs this same assembly there. The second pass,
 * inside that child, claims a named mutex and hooks assembly resolution so dependencies and
 * language packs load from resources embedded in this executable. It then hands control to
 * AppProxy. Failures end in a message box, localized once the language assembly has loaded and in
 * English otherwise.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Security.Permissions;
using System.Windows;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Interfaces.Core.SystemApi;
using Localization.Languages;
using SetupTSE.Main;

namespace SetupTSE
{
    internal class Program
    {
        private const int LoadLibrarySearchSystem32 = 0x00000800;
        [DllImport("kernel32.dll")]
        public static extern bool SetDefaultDllDirectories(int directoryFlags);

        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                // Ensure that the dependency DLLs are only loaded from the System32 directory
                SetDefaultDllDirectories(LoadLibrarySearchSystem32);

                // This branch is taken only on the first pass; ExecuteAssembly below re-enters
                // Main in the child domain, where this test is false.
                if (AppDomain.CurrentDomain.IsDefaultAppDomain())
                {
                    // The child reuses this setup, so it keeps the same application base; with
                    // probing off, assemblies not already loaded reach the AssemblyResolve handler
                    // instead of being found on disk.
                    AppDomainSetup currentSetup = AppDomain.CurrentDomain.SetupInformation;
                    currentSetup.DisallowApplicationBaseProbing = true; //don't allow the secondary AD to probe the application directory

                    PermissionSet permissions = new PermissionSet(PermissionState.Unrestricted);

                    // The child's return value becomes this process's exit code, so RunApp's
                    // result or the error codes below pass straight through.
                    AppDomain newDomain = AppDomain.CreateDomain("SetupTSEDomain", null, currentSetup,
                                                                 permissions);

                    // Launch this application again in the new Domain
                    int result = newDomain.ExecuteAssembly(typeof(Program).Assembly.Location, args);

                    // we're back from the child AppDomain
                    return result;
                }

                //  ***** START OF EXECUTION IN THE SECONDARY APP DOMAIN *****

                using (var mutex = new System.Threading.Mutex(true, @"SetupTSE_Mutex", out bool createdNew))
                {
                    // if this package is already installing, close the current instance
                    if (!createdNew)
                    {
                        // createdNew is false when another process already holds the mutex name,
                        // so this instance exits before hooking resolution or showing any UI.
                        return (int)WindowsError.INSTALL_ALREADY_RUNNING;
                    }

                    // The handlers are attached before AppProxy is created, so loads that fail
                    // from here on are served from embedded resources.
                    AppDomain.CurrentDomain.AssemblyResolve += Resolve;
                    AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += Resolve;
                    AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

                    var proxy = new AppProxy();
                    return proxy.RunApp(args);
                }
            }
            catch (Exception e)
            {
                // An exception escaping either pass ends here: its HResult goes into the prompt
                // and the caller gets a fixed failure code.
                HandleFatalExceptionWithPrompt(e.HResult);
                return (int)WindowsError.INSTALL_FAILURE;
            }
        }

        /// <summary>
        /// The code prints as eight hex digits, e.g. an HResult of -2147024894 shows as 0x80070002.
        /// The English text is swapped for localized strings only when the language assembly is
        /// already loaded.
        /// </summary>
        public static void HandleFatalExceptionWithPrompt(int errorCode)
        {
            string newLine = Environment.NewLine;
            string message = string.Format("The Intel® Total Storage Encryption installer ran into problem.{0} {1} Internal error code: 0x{2:X8} {3} {4} Visit support.example for help.", newLine, newLine, errorCode, newLine, newLine);
            string caption = "APPLICATION FAILED TO LAUNCH";

            if (IsLocalizationLoaded())
            {
                message = CreateLocalizedErrorMessage(errorCode);
                caption = CreateLocalizedErrorCaption();
            }

            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        /// <summary>
        /// Unlike the prompt path, this always reads the localized string without first checking
        /// that the language assembly is loaded.
        /// </summary>
        public static void HandleExceptionToConsole(int errorCode)
        {
            string message = CreateLocalizedErrorMessage(errorCode);

            ConsoleManager.AttachConsole();
            Console.WriteLine(String.Empty);
            Console.Write(message);
            ConsoleManager.DetachConsole();
        }

        /// <summary>
        /// For example, version 6.3 gives false and 10.0.19045 gives true.
        /// </summary>
        public static bool IsOsSupported()
        {
            OperatingSystem osInfo = Environment.OSVersion;
            return osInfo.Version >= new Version(10, 0);
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // ExceptionObject is typed as object; when it holds no Exception, no prompt is shown.
            if(e.ExceptionObject is Exception exception)
            {
                HandleFatalExceptionWithPrompt(exception.HResult);
            }
        }

        /// <summary>
        /// Each Assembly.Load of a byte array yields a separate copy, so an exact full-name match
        /// among loaded assemblies is returned first. Other names map to an embedded resource whose
        /// bytes are loaded.
        /// </summary>
        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            var domain = (AppDomain)sender;

            System.Collections.Generic.IEnumerable<Assembly> assemblies = domain.GetAssemblies().Where(a => a.FullName == args.Name);
            if (assemblies.Any())
            {
                return assemblies.FirstOrDefault();
            }

            var assemblyNameObject = new AssemblyName(args.Name);

            if (assemblyNameObject.Name == "SetupTSE.resources")
            {
                return domain.GetAssemblies().FirstOrDefault();
            }

            var resourceName = assemblyNameObject.Name == "Localization.resources"
                ? GetLocalizationResourcesAssemblyName(assemblyNameObject)
                : $"SetupTSE.{assemblyNameObject.Name}.dll";

            // For any other assembly, read it from its embedded resource.
            // We need to do this because all assemblies, including the ones that tell us how to read
            // from our package, are embedded in ourself

            if (string.IsNullOrEmpty(resourceName))
            {
                return null;
            }
            // A null stream means no resource has that name; returning null tells the runtime the
            // load failed.
            using (global::System.IO.Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (resourceStream != null)
                {
                    var assemblyBytes = new byte[resourceStream.Length];
                    resourceStream.Read(assemblyBytes, 0, assemblyBytes.Length);

                    return Assembly.Load(assemblyBytes);
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Tries, in order: Chinese by parent culture, the full culture name, the two-letter
        /// language, Norwegian variants folded to no, then en. Example: pt-BR requested with only
        /// pt embedded gives SetupTSE.Localization.resources.pt.dll. Only the middle two checks
        /// consult the embedded list.
        /// </summary>
        private static string GetLocalizationResourcesAssemblyName(AssemblyName assemblyNameObject)
        {
            const string DefaultLanguageCode = "en";
            string chosenCulture = DefaultLanguageCode;
            var supportedPrefixes = GetSupportedPrefixes();

            string twoLetterCurrentCulture = assemblyNameObject.CultureInfo.TwoLetterISOLanguageName;
            string currentCulture = assemblyNameObject.CultureInfo.Name;

            // Chinese
            if (twoLetterCurrentCulture == "zh")
            {
                // Regional Chinese cultures share a parent tag, for example zh-CN under zh-Hans.
                chosenCulture = assemblyNameObject.CultureInfo.Parent.IetfLanguageTag;
            }
            // Check if the entire name of the language is supported (pt-BR for example)
            else if (supportedPrefixes.Contains(currentCulture))
            {
                chosenCulture = currentCulture;
            }
            // Check if only the X first characters match (pt)
            else if (supportedPrefixes.Contains(twoLetterCurrentCulture))
            {
                chosenCulture = twoLetterCurrentCulture;
            }
            // Norwegian
            else if(twoLetterCurrentCulture == "no" || twoLetterCurrentCulture == "nb" || twoLetterCurrentCulture == "nn")
            {
                chosenCulture = "no";
            }

            // return built in resource name based on extracted culture
            return $"SetupTSE.Localization.resources.{chosenCulture}.dll";
        }

        /// <summary>
        /// Matches by name prefix, so it is true only once some language assembly has been loaded.
        /// </summary>
        private static bool IsLocalizationLoaded()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName.StartsWith("Localization.resources"));
        }

        /// <summary>
        /// Example: SetupTSE.Localization.resources.pt-BR.dll yields pt-BR. An empty list leaves
        /// every culture except Chinese and Norwegian on en.
        /// </summary>
        private static System.Collections.Generic.List<string> GetSupportedPrefixes()
        {
            var regex = new Regex("SetupTSE.Localization.resources.(.*).dll");
            var manifestResourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            var languageLocales = new System.Collections.Generic.List<string>();

            foreach (string resourceName in manifestResourceNames)
            {
                Match match = regex.Match(resourceName);

                if (match.Success)
                {
                    // Group 1 is the text between parenthesis
                    languageLocales.Add(match.Groups[1].Value);
                }
            }

            return languageLocales;
        }

        private static string CreateLocalizedErrorMessage(int errorCode)
        {
            return string.Format(Resources.ERROR_FATAL_GENERIC, errorCode);
        }

        private static string CreateLocalizedErrorCaption()
        {
            return Resources.APP_FAILED_CAPTION;
        }
    }
}
