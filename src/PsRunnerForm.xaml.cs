/*
 * Setup window. Its view model lists only supported installs as CadPlatformViewModel rows and
 * preselects the one matching the stored Settings, or else the first supported one. It also
 * carries a RunOnSetup flag. The Set button closes the window with DialogResult true, which
 * ProjectStudioStarter.Setup treats as acceptance before reading the selection and flag from
 * RunnerFromViewModel.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace StartApplication
{
    /// <summary>
    /// Interaction logic for PsRunnerForm.xaml
    /// </summary>
    public partial class PsRunnerForm : Window
    {
        public PsRunnerForm(ICollection<CadPlatform> cadPlatforms, Settings settings)
        {
            // Assigned before InitializeComponent, so the XAML bindings read their values from
            // this object.
            RunnerFromViewModel = new PsRunnerFromViewModel(cadPlatforms, settings);
            DataContext = RunnerFromViewModel;
            InitializeComponent();
        }
        
        public PsRunnerFromViewModel RunnerFromViewModel { get; set; }

        private void SetButtonClick(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true to ProjectStudioStarter.Setup.
            DialogResult = true;
            Close();
        }

        public sealed class PsRunnerFromViewModel : INotifyPropertyChanged
        {
            /// <summary>
            /// Defaults to true, so accepting the dialog launches the CAD program unless the value
            /// is changed.
            /// </summary>
            private bool _runOnSetup = true;
            
            
            public PsRunnerFromViewModel(ICollection<CadPlatform> cadPlatforms, Settings settings)
            {
                GroupBoxTitle = $"Выбор используемой Cad платформы и его версии для {RunnerInfo.AppName}";
                Title = $"Конфигурация {RunnerInfo.AppName}";

                // First throws InvalidOperationException when nothing is supported, but Main opens
                // setup only after finding a supported install. Example: a stored path matching
                // the second supported install preselects it; with no match, the first is
                // preselected.
                var cadPlatform = settings.FindPlatform(cadPlatforms.Where(t => t.IsSupported)) ?? cadPlatforms.First(t => t.IsSupported);
                Acads = new List<CadPlatformViewModel>();
                
                // Reference equality marks the single preselected row. Unsupported installs get no
                // row.
                foreach (var autocad in cadPlatforms)
                {
                    if (autocad.IsSupported)
                    {
                        Acads.Add(new CadPlatformViewModel(autocad, autocad == cadPlatform));
                    }
                }
            }

            public string GroupBoxTitle { get; private set; }

            public string Title { get; private set; }

            public List<CadPlatformViewModel> Acads { get; set; }

            public bool RunOnSetup
            {
                get { return _runOnSetup; }
                set
                {
                    _runOnSetup = value;
                    OnPropertyChanged("RunOnSetup");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// Copying to a local avoids invoking a handler that was removed after the null check.
            /// </summary>
            public void OnPropertyChanged(string propertyName)
            {
                var handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }
    }
}
