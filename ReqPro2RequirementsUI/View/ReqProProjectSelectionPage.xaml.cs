/*
 * Ties the project selection page to its view model, showing the connecting visuals while the
 * model is connecting and the input visuals for Input and Failed. It also passes SaveState on to
 * the model. The state is applied at construction and again after every property change the model
 * raises.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for ReqProProjectSelectionPage.xaml
    /// </summary>
    public partial class ReqProProjectSelectionPage : Page, Interfaces.ISaveState
    {
        ReqProProjectSelectionViewModel _model;

        internal ReqProProjectSelectionPage(ReqProProjectSelectionViewModel model)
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
            // Failed maps to StatusInput just like Input, so this page shows no separate failure
            // visuals; any state not listed leaves the grid unchanged.
            if( _model.CurrentState == ReqProProjectSelectionViewModel.State.Input )
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if( _model.CurrentState == ReqProProjectSelectionViewModel.State.Failed )
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if( _model.CurrentState == ReqProProjectSelectionViewModel.State.Connecting )
            {
                VisualStateManager.GoToElementState(gridInput, "StatusConnecting", true);
            }
        }

        public void SaveState()
        {
            if( _model != null )
            {
                _model.Save();
            }
        }
    }
}
