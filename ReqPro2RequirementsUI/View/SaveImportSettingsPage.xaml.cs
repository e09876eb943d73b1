/*
 * Shows the save-settings step and mirrors the view model's CurrentState into the visual states of
 * gridSave: Input shows the normal form, and Saving shows the progress bar and disables the Save
 * button.
 */
using ReqPro2RequirementsUI.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for SaveImportSettingsPage.xaml
    /// </summary>
    public partial class SaveImportSettingsPage : Page
    {

        SaveSettingsViewModel _model = null;


        internal SaveImportSettingsPage(SaveSettingsViewModel model)
        {
            this.InitializeComponent();

            this._model = model;

            _model.PropertyChanged += (sender, args) =>
            {
                SetStageManager();
            };

            this.DataContext = _model;

            // No change event has fired yet, so this call sets the initial visual state.
            SetStageManager();
        }


        /// <summary>
        /// Runs on every model property change; states other than Input and Saving leave the last
        /// visual state in place.
        /// </summary>
        private void SetStageManager()
        {

            switch (this._model.CurrentState)
            {
                case ReqPro2RequirementsUI.ViewModel.SaveSettingsViewModel.State.Input:
                    System.Windows.VisualStateManager.GoToElementState(this.gridSave, "StatusInput", true);
                    break;
                case ReqPro2RequirementsUI.ViewModel.SaveSettingsViewModel.State.Saving:
                    System.Windows.VisualStateManager.GoToElementState(this.gridSave, "StatusSaving", true);
                    break;
            }

        }
    }
}
