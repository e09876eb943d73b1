/*
 * Connects the login page to its view model in three ways: the model's state drives the input
 * grid's visual state, the password box pushes its text into the model, and SaveState passes
 * saving on to the model. Both subscriptions are made before the data context is set, and the
 * state is applied once at the end, so the page opens in the model's current state.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for ReqProLoginPage.xaml
    /// </summary>
    public partial class ReqProLoginPage : Page, Interfaces.ISaveState
    {
        ReqProLoginViewModel _model;

        internal ReqProLoginPage(ReqProLoginViewModel model)
        {
            InitializeComponent();

            _model = model;
            _model.PropertyChanged += (sender, args) =>
            {
                SetStageManager();
            };
            // PasswordBox.Password is not a dependency property and cannot be bound, so each edit
            // is copied into the model by hand. Nothing here copies a password back into the box.
            tboPassword.PasswordChanged += (sender, args) =>
            {
                _model.Password = tboPassword.Password;
            };
            this.DataContext = _model;

            SetStageManager();   
        }

        private void SetStageManager()
        {
            if (_model.CurrentState == ReqProLoginViewModel.State.Input)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if (_model.CurrentState == ReqProLoginViewModel.State.Failed)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if (_model.CurrentState == ReqProLoginViewModel.State.Connecting)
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
