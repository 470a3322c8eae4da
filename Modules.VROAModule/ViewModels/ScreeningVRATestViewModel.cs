/*
 * Adapts the VRA reward test to screening by routing activation and signal presentation to a
 * screening control that is created on first use, and by reading settings from the screening
 * section of the VROA settings. It exposes double-blind and freehand flags that decide whether the
 * level fields are shown or editable. The freehand value is kept on the control, so change notices
 * raised by the control are passed on together with the dependent level properties. Deactivation
 * clears both flags before the base teardown.
 */
using System;
using System.ComponentModel;

using Common.SettingsUi;
using Common.Interfaces.Enums;
using Common.SelviTixUiElements.Module.ViewModels.Aud.Audiometry.Audiogram;
using Common.Interfaces.Setup;
using Common.Interfaces.ModuleInterface;
using Modules.VROAModule.ViewModels.Setup;
using Seldavex.MvvmTools.Converters;
using Modules.BaseModule.ViewModels.Aud;
using Modules.VROAModule.Views;

using System.Windows;

namespace Modules.VROAModule.ViewModels
{
    public class ScreeningVRATestViewModel : BaseVRARewardTestViewModel, IAudiometryStoreViewModel
    {
        private VRAScreeningControl m_screeningControl;

        public ScreeningVRATestViewModel(IModuleController moduleController,
            VROAViewModel vroaViewModel)
            : base(TestId.VraScreening, moduleController, vroaViewModel)
        {
            m_name = EnumLocalizationConverter.Convert(TestId.VraScreening);
        }

        public override IVRASettings IVRASettings => ScreeningSettings;

        public VRAScreeningSettings ScreeningSettings => VROASettings.ScreeningSettings;

        protected override void CreateSidePanels() { } //We don't need any side panels for screening

        /// <summary>
        /// A repeat call while active does nothing, so the control is activated once per session,
        /// after base activation.
        /// </summary>
        public override void Activate(bool loadDefaults = true)
        {
            if (IsActive)
            {
                return;
            }
            
            base.Activate(loadDefaults);

            ScreeningControl.Activate();
        }

        public override void Deactivate(bool resetTest)
        {
            if (!IsActive)
            {
                return;
            }

            ScreeningControl?.Deactivate();
            // Both flags are reset so the next activation starts single blind and not freehand.
            IsDoubleBlind = false;
            IsFreehand = false;

            base.Deactivate(resetTest);
        }

        public override bool TraditionalVRA => true;

        public bool IsDeviceConnected => false;

        protected override void StartVRA()
        {
            base.StartVRA();
        }

        protected override void StopVRA()
        {
            base.StopVRA();

            IsDoubleBlind = false;
        }

        /// <summary>
        /// Does nothing while test actions are disabled; unlike TestAction, this path presents the
        /// signal with a null argument.
        /// </summary>
        protected override void Test(bool test)
        {
            if (!IsTestActionEnabled)
            {
                return;
            }

            ScreeningControl.PresentSignal(test, null);
        }

        protected override ISetup GenerateSetup()
        {
            return new BaseSetupViewModel(ScreeningSettings, EnumLocalizationConverter.Convert(TestId.VraScreening), TestId.VraScreening);
        }

        /// <summary>
        /// Double blind and not freehand hides both levels; freehand shows them and also enables
        /// them, whatever the double-blind state.
        /// </summary>
        public override bool ShowLevel => IsFreehand || !IsDoubleBlind; //We only show the Level fields when freehand or single blind
        public override bool ShowLevel2 => IsFreehand || !IsDoubleBlind;
        public override bool IsLevelDisabled => !IsFreehand;

        public override bool IsDoubleBlind
        {
            set
            {
                if (SetProperty(value, ref m_isDoubleBlind))
                {
                    OnPropertyChanged(nameof(ShowLevel), nameof(ShowLevel2), nameof(IsLevelDisabled));
                }
            }
            // An unset backing value reads as false.
            get => m_isDoubleBlind ?? false;
        }

        public bool IsFreehand
        {
            // No backing field here: the value is kept on the screening control.
            set => SetProperty(value, IsFreehand, () => ScreeningControl.IsFreehand = value);
            get => ScreeningControl.IsFreehand;
        }

        public override Action<bool, object> TestAction => (test, arg) => ScreeningControl.PresentSignal(test, arg);

        /// <summary>
        /// The field is assigned only when null, so the change handler is attached once.
        /// </summary>
        public VRAScreeningControl ScreeningControl
        {
            get
            {
                if (m_screeningControl == null)
                {
                    m_screeningControl = new VRAScreeningControl(this);
                    m_screeningControl.PropertyChanged += OnScreeningControlPropertyChanged;
                }

                return m_screeningControl;
            }
        }

        private void OnScreeningControlPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.PropertyName == nameof(IsFreehand))
            {
                OnPropertyChanged(nameof(IsFreehand), nameof(ShowLevel), nameof(ShowLevel2), nameof(IsLevelDisabled));
            }
        }

        protected override FrameworkElement GenerateView() => new VRAScreeningTestView(this);
    }
}
