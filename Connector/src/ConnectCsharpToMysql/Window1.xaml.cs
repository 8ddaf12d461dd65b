/*
 * WPF entry point: Main creates the App, attaches the startup handler and start window, then runs
 * it. Launched with "/u" and a product code, startup deletes the .oned files in the "ObriDor"
 * folder under the user's documents, starts msiexec to remove that product and exits before any
 * window opens.
 */
namespace ConnectCsharpToMysql
{
    public class App : System.Windows.Application
    {
        private void Application_Startup(object sender, System.Windows.StartupEventArgs e)
        {
            string[] args = e.Args;
            // Both the flag and args[1] are required; otherwise startup falls through to the
            // normal window.
            if (args.Length >= 2 && args[0] == "/u")
            {
                string dataFolder = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "ObriDor");
                if (System.IO.Directory.Exists(dataFolder))
                {
                    string[] files = System.IO.Directory.GetFiles(dataFolder, "*.oned");
                    foreach (string file in files)
                    {
                        // A file that fails to delete is skipped, so the other files and the
                        // uninstall still go ahead.
                        try
                        {
                            System.IO.File.Delete(file);
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
                string productCode = args[1];
                string systemFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System);
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(systemFolder + "\\msiexec.exe", "/x " + productCode);
                // msiexec runs as a separate process and is not waited on.
                System.Diagnostics.Process.Start(startInfo);
                // Exiting here keeps the StartupUri window from ever opening.
                System.Environment.Exit(0);
            }
        }
        
        [System.Diagnostics.DebuggerNonUserCode()]
        public void InitializeComponent()
        {
            this.Startup += new System.Windows.StartupEventHandler(this.Application_Startup);
            this.StartupUri = new System.Uri("Window1.xaml", System.UriKind.Relative);
        }
        
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCode()]
        public static void Main()
        {
            App app = new App();
            // This must come before Run so the Startup handler is attached when the event fires.
            app.InitializeComponent();
            app.Run();
        }
    }
}
