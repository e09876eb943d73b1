/*
 * Binds the attribute mapping page to its view model and mirrors the model's state in the input
 * grid's visual state. Through ISaveState it lets the wizard save the model. The state is applied
 * at construction and again after every property change the model raises.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for ReqProAttributeMappingPage.xaml
    /// </summary>
    public partial class ReqProAttributeMappingPage : Page, Interfaces.ISaveState
    {
        ReqProAttributeMappingViewModel _model;

        internal ReqProAttributeMappingPage(ReqProAttributeMappingViewModel model)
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
            // Unlike the login and project selection pages, this page gives Failed its own
            // StatusFailed visuals instead of reusing StatusInput.
            if( _model.CurrentState == ReqProAttributeMappingViewModel.State.Input )
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if( _model.CurrentState == ReqProAttributeMappingViewModel.State.Connecting )
            {
                VisualStateManager.GoToElementState(gridInput, "StatusConnecting", true);
            }
            else if( _model.CurrentState == ReqProAttributeMappingViewModel.State.Failed )
            {
                VisualStateManager.GoToElementState(gridInput, "StatusFailed", true);
            }
        }

        /// <summary>
        /// Hands saving to the view model; the page holds no data of its own besides the model.
        /// </summary>
        public void SaveState()
        {
            if( _model != null )
            {
                _model.Save();
            }
        }
    }
}
