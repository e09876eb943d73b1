/*
 * Mirrors the document-type mapping page for the issue-type to requirement mapping step, driving
 * gridInput from a JiraIssueTypesViewModel: Input shows the list, Connecting the loading panel and
 * Failed the error panel.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
	/// <summary>
	/// Interaction logic for JiraIssueTypesToReqProRequirementSelectionPage.xaml
	/// </summary>
	public partial class JiraIssueTypesToReqProRequirementSelectionPage : ISaveState
	{
	    private JiraIssueTypesViewModel _model;
        internal JiraIssueTypesToReqProRequirementSelectionPage(JiraIssueTypesViewModel model)
		{
			InitializeComponent();
			_model = model;
			// The handler reacts to every property change of the model, so the visual state is
			// recomputed even when only list data changes.
			_model.PropertyChanged += (sender, args) => { SetStageManager(); };
			DataContext = _model;
			SetStageManager();
		}

        private void SetStageManager()
        {
            if (_model.CurrentState == JiraIssueTypesViewModel.State.Input)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if (_model.CurrentState == JiraIssueTypesViewModel.State.Connecting)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusConnecting", true);
            }
            else if (_model.CurrentState == JiraIssueTypesViewModel.State.Failed)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusFailed", true);
            }
        }

        /// <summary>
        /// Called through ISaveState; forwards to the model's Save.
        /// </summary>
        public void SaveState()
        {
            if (_model != null)
            {
                _model.Save();
            }
        }
	}
}
