/*
 * Shows the field-selection step and switches gridInput between the input panel and a loading
 * panel according to the view model's CurrentState, re-evaluated on every property change.
 * Implementing ISaveState makes the window call SaveState before leaving this step.
 */
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.ViewModel;
using System.Windows;
using System.Windows.Controls;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for TagFieldSelectionPage.xaml
    /// </summary>
    public partial class TagFieldSelectionPage : Page, ISaveState
    {

        JiraFieldViewModel _model = null;


        internal TagFieldSelectionPage(JiraFieldViewModel model)
        {
            this.InitializeComponent();

            this._model = model;

            _model.PropertyChanged += (sender, args) =>
            {
                SetStageManager();
            };

            this.DataContext = _model;

            SetStageManager();
        }


        private void SetStageManager()
        {

            switch (this._model.CurrentState)
            {
                case JiraFieldViewModel.State.Input:
                // A failed load falls back to the input panel rather than staying on the loading
                // one.
                case JiraFieldViewModel.State.Failed:
                    System.Windows.VisualStateManager.GoToElementState(this.gridInput, "StatusInput", true);
                    break;
                case JiraFieldViewModel.State.Connecting:
                    System.Windows.VisualStateManager.GoToElementState(this.gridInput, "StatusConnecting", true);
                    break;

            }

        }

        public void SaveState()
        {
            // Forwards to the model's Save; a null model is skipped.
            if (this._model != null) this._model.Save();
        }
    }
}
