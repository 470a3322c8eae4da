/*
 * Owns both VRA tests, built on the module's shared VROASettings, and passes Activate and
 * Deactivate to whichever test IsScreening selects. If IsScreening changes while the page is
 * active, the test that was shown is deactivated and the newly chosen one is activated. ActiveTest
 * is then announced so bindings switch views. m_isActive records whether the page is shown, so a
 * change while it is hidden only raises the property change.
 */
using System.ComponentModel;
using Common.Interfaces.ModuleInterface;
using Modules.VROAModule.ViewModels.Setup;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// The VRA module's main view model: holds the traditional and the screening test; its test page shows the one
    /// the settings choose (VROASettings.IsScreening) and switches when that setting changes.
    /// </summary>
    public class VROAViewModel : PropertyChangeHelper
    {
        private bool m_isActive;

        public VROAViewModel(IModuleController moduleController)
        {
            VROASettings = moduleController.SettingsManager.GetSetting<VROASettings>();
            TraditionalTest = new TraditionalVRATestViewModel(moduleController, this);
            ScreeningTest = new ScreeningVRATestViewModel(moduleController, this);
            // Subscribed only after both tests exist, because the handler may deactivate or
            // activate either of them.
            VROASettings.PropertyChanged += OnVROASettingsPropertyChanged;
        }

        public VROASettings VROASettings { get; }

        public TraditionalVRATestViewModel TraditionalTest { get; }

        public ScreeningVRATestViewModel ScreeningTest { get; }

        public BaseVRARewardTestViewModel ActiveTest => VROASettings.IsScreening ? ScreeningTest : TraditionalTest;

        public void Activate()
        {
            m_isActive = true;
            ActiveTest.Activate();
        }

        public void Deactivate()
        {
            m_isActive = false;
            ActiveTest.Deactivate(true);
        }

        private void OnVROASettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(VROASettings.IsScreening))
            {
                return;
            }
            // ActiveTest already reflects the new value, so the test that was shown is the other
            // one.
            if (m_isActive)
            {
                (VROASettings.IsScreening ? (BaseVRARewardTestViewModel)TraditionalTest : ScreeningTest).Deactivate(true);
                ActiveTest.Activate();
            }
            OnPropertyChanged(nameof(ActiveTest));
        }
    }
}
