#pragma warning disable 1591

namespace LowBatteryNotify {
    
    
    /// <summary>
    /// App
    /// </summary>
    public partial class App : System.Windows.Application {
        
        [System.Runtime.InteropServices.DllImportAttribute("kernel32.dll", EntryPoint="GetUserDefaultUILanguage")]
        public static extern int GetUserDefaultUILanguage();

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            SetLangResource();
            base.OnStartup(e);
        }

        private void SetLangResource()
        {
            int LangId = GetUserDefaultUILanguage();
            string key = LangId.ToString("x8").Substring(4);
            System.Windows.ResourceDictionary language = null;
            switch (key)
            {
                case "0400":
                case "0409":
                case "0c09":
                case "1009":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/en.xaml", System.UriKind.Relative) };
                    break;
                case "0404":
                case "0c04":
                case "1404":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/zh-Hant.xaml", System.UriKind.Relative) };
                    break;
                case "0004":
                case "0804":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/zh-Hans.xaml", System.UriKind.Relative) };
                    break;
                case "0416":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/pt-BR.xaml", System.UriKind.Relative) };
                    break;
                case "0005":
                case "0405":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/cs.xaml", System.UriKind.Relative) };
                    break;
                case "0013":
                case "0413":
                case "0813":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/nl.xaml", System.UriKind.Relative) };
                    break;
                case "000c":
                case "040c":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/fr.xaml", System.UriKind.Relative) };
                    break;
                case "0007":
                case "0407":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/de.xaml", System.UriKind.Relative) };
                    break;
                case "000e":
                case "040e":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/hu.xaml", System.UriKind.Relative) };
                    break;
                case "0010":
                case "0410":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/it.xaml", System.UriKind.Relative) };
                    break;
                case "0015":
                case "0415":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/pl.xaml", System.UriKind.Relative) };
                    break;
                case "0816":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/pt-PT.xaml", System.UriKind.Relative) };
                    break;
                case "0019":
                case "0419":
                case "0819":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/ru.xaml", System.UriKind.Relative) };
                    break;
                case "000a":
                case "0c0a":
                case "040a":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/es.xaml", System.UriKind.Relative) };
                    break;
                case "0001":
                case "0401":
                case "2001":
                case "0c01":
                case "1401":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/ar.xaml", System.UriKind.Relative) };
                    break;
                case "0021":
                case "0421":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/id.xaml", System.UriKind.Relative) };
                    break;
                case "0011":
                case "0411":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/ja.xaml", System.UriKind.Relative) };
                    break;
                case "001e":
                case "041e":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/th.xaml", System.UriKind.Relative) };
                    break;
                case "001f":
                case "041f":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/tr.xaml", System.UriKind.Relative) };
                    break;
                case "002a":
                case "042a":
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/vi.xaml", System.UriKind.Relative) };
                    break;
                default:
                    language = new System.Windows.ResourceDictionary { Source = new System.Uri(@"LangResources/en.xaml", System.UriKind.Relative) };
                    break;
            }
            Resources.MergedDictionaries.Add(language);
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        public static void Main() {
            LowBatteryNotify.App app = new LowBatteryNotify.App();
            app.InitializeComponent();
            app.Run();
        }
    }
}

#pragma warning restore 1591
