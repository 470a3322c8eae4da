/*
 * Main window: lists the database's clients and shows a VRA tab and a Calibration tab. Choosing
 * another client saves the sessions, switches the database's selected client and builds a new VRA
 * view for it; if the switch fails, the list returns to the previous client. A new client is
 * saved, added and then selected, which goes through the same switch. The patient audiogram button
 * finds or creates the selected client's audiometry data set and opens a window on it.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common.Data;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Data;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Cores.AudCalibration.ViewModels;
using Cores.AudCalibration.Views;
using Modules.AudModule.ViewModels.Tone;
using Modules.VROAModule.ViewModels;
using Modules.VROAModule.Views;
using Seldavex.MvvmTools.Services;

namespace Suite
{
    /// <summary>One window: the client selection, and a tab for each screen of the suite.</summary>
    public partial class MainWindow : Window
    {
        private readonly IModuleController m_moduleController;
        private readonly TabItem m_vraTab = new TabItem { Header = "VRA" };

        public MainWindow()
        {
            InitializeComponent();
            m_moduleController = SeldavexServiceProvider.Resolve<IModuleController>();
            Clients.ItemsSource = m_moduleController.Database;
            // Equals the database's selection, so the guard in OnClientSelected makes any
            // selection event from this assignment do nothing.
            Clients.SelectedItem = m_moduleController.Database.SelectedClient;
            Screens.Items.Add(m_vraTab);
            // The tab stays in place; ShowVraModule only replaces its content, here and on every
            // client switch.
            ShowVraModule();
            Screens.Items.Add(new TabItem { Header = "Calibration", Content = new CalibrationInfoView { DataContext = new CalibrationInfoViewModel() } });
        }

        private void OnClientSelected(object sender, SelectionChangedEventArgs e)
        {
            // When the list already shows the database's client (start-up, or the reset below),
            // nothing is saved or rebuilt.
            if (Clients.SelectedItem == m_moduleController.Database.SelectedClient)
                return;
            ((ModuleController)m_moduleController).SaveSessions();
            // If SelectClient refuses, the list is put back. That assignment re-enters this
            // handler, where the guard above stops it. A selection that is not an IClient skips
            // the switch but still rebuilds the VRA view.
            if (Clients.SelectedItem is IClient client && !m_moduleController.Database.SelectClient(client))
                Clients.SelectedItem = m_moduleController.Database.SelectedClient;
            else
                ShowVraModule();
        }

        /// <summary>The VRA module keeps its test data in the selected client's session, so each client gets its own.</summary>
        private void ShowVraModule()
        {
            // A new view model and view each time, so the VRA tab works on the client that is
            // selected at that moment.
            m_vraTab.Content = new VROAView(new VROAViewModel(m_moduleController));
        }

        private void OnNewClient(object sender, RoutedEventArgs e)
        {
            IClient client = m_moduleController.Database.CreateClient();
            client.FirstName = NewFirstName.Text;
            client.LastName = NewLastName.Text;
            // A client that fails to save is neither added nor selected.
            if (!client.Save())
                return;
            m_moduleController.Database.AddClient(client);
            // Setting the selection goes through the same save-and-switch path as picking a client
            // in the list.
            Clients.SelectedItem = client;
        }

        /// <summary>Opens the patient audiogram window on the selected client's current audiometry data set.</summary>
        private void OnPatientAudiogram(object sender, RoutedEventArgs e)
        {
            if (m_moduleController.Database.SelectedClient == null)
                return;
            ISession session = m_moduleController.GetSession(ModuleId.Aud);
            // The first pure-tone audiometry data set in the session is reused. Only if there is
            // none is a new one created and added, so repeated clicks open the same data.
            var dataSet = session.OfType<AudiometryDataSet>().FirstOrDefault(d => d.TestId == TestId.Aud);
            if (dataSet == null)
                session.Add(dataSet = (AudiometryDataSet)DatasetFactory.CreateDataSet(TestId.Aud, session));
            // The window gets this data set directly, so the audiogram shows what the session
            // holds.
            m_moduleController.DialogHelper.ShowWindow(new PatientAudiogramViewModel(m_moduleController) { DataSet = dataSet }, null);
        }
    }
}
