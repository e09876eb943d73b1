/*
 * Mirrors the predefined-settings page's view model state as a visual state on the page grid. The
 * page binds to the model and reruns the mapping on every property change the model raises. It
 * also applies the mapping once at construction, so the first state shows before any change event.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for PredefinePage.xaml
    /// </summary>
    public partial class PredefinePage : Page
    {
        PredefineSelectionViewModel _model;

        internal PredefinePage(PredefineSelectionViewModel model)
        {
            InitializeComponent();

            _model = model;
            _model.PropertyChanged += (sender, args) =>
            {
                SetStageManager();
            };
            this.DataContext = _model;

            SetStageManager();   
        }

        private void SetStageManager()
        {
            // Input, Loading and Failed each have their own visual state; any other state leaves
            // the grid as it was.
            if (_model.CurrentState == PredefineSelectionViewModel.State.Input)
            {
                VisualStateManager.GoToElementState(gridPredefine, "StatusInput", true);
            }
            else if (_model.CurrentState == PredefineSelectionViewModel.State.Loading)
            {
                VisualStateManager.GoToElementState(gridPredefine, "StatusLoading", true);
            }
            else if (_model.CurrentState == PredefineSelectionViewModel.State.Failed)
            {
                VisualStateManager.GoToElementState(gridPredefine, "StatusFailed", true);
            }
        }
    }
}
