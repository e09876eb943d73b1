/*
 * Binds the login form to its view model and shows the connecting progress bar only while the
 * model reports Connecting; Input and Connected both return to the plain form. The password is
 * copied to the model by hand on each change.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for JiraLoginPage.xaml
    /// </summary>
    public partial class JiraLoginPage : ISaveState
    {
        private JiraLoginViewModel _model;
        internal JiraLoginPage(JiraLoginViewModel model)
        {
            InitializeComponent();
            _model = model;
            _model.PropertyChanged += (sender, args) => { SetStageManager(); };
            // PasswordBox.Password is not a dependency property and cannot be data bound, so this
            // handler is the path from the box to _model.Password.
            tboPassword.PasswordChanged += (sender, args) => { _model.Password = tboPassword.Password; };
            DataContext = _model;
            SetStageManager();
        }

        private void SetStageManager()
        {
            if (_model.CurrentState == JiraLoginViewModel.State.Input)
            {
                VisualStateManager.GoToElementState( gridInputs, "StatusInput",true);
            }
            else if (_model.CurrentState == JiraLoginViewModel.State.Connected )
            {
                VisualStateManager.GoToElementState(gridInputs, "StatusInput", true);
            }
            else if (_model.CurrentState == JiraLoginViewModel.State.Connecting)
            {
                VisualStateManager.GoToElementState(gridInputs,"StatusConnecting",true);
            }
        }

        public void SaveState()
        {
            if (_model != null)
            {
                _model.Save();
            }
        }
    }
}
