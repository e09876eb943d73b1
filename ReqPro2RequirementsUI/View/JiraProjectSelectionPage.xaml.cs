/*
 * Shows either the project combo box or a loading progress bar, chosen from the selection view
 * model's CurrentState each time the model raises PropertyChanged and once on construction;
 * SaveState passes saving to the model.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for JiraProjectSelectionPage.xaml
    /// </summary>
    public partial class JiraProjectSelectionPage : ISaveState
    {
        private JiraProjectSelectionViewModel _model;
        internal JiraProjectSelectionPage(JiraProjectSelectionViewModel model)
        {
            InitializeComponent();
            _model = model;
            _model.PropertyChanged += (sender, args) => { SetStateManager(); };
            DataContext = _model;
            SetStateManager();
        }

        /// <summary>
        /// GoToElementState is needed because the state group is attached to a Grid, not to a
        /// control template.
        /// </summary>
        private void SetStateManager()
        {
            if (_model.CurrentState == JiraProjectSelectionViewModel.State.Input)
            {
                VisualStateManager.GoToElementState(gridInputs, "StatusInput", true);
            }
            else if (_model.CurrentState == JiraProjectSelectionViewModel.State.Failed)
            {
                VisualStateManager.GoToElementState(gridInputs, "StatusInput", true);
            }
            else if (_model.CurrentState == JiraProjectSelectionViewModel.State.Connecting)
            {
                VisualStateManager.GoToElementState(gridInputs, "StatusConnecting", true);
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
