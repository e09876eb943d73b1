/*
 * Switches the issue-type to document-type mapping page between its list, loading panel and error
 * panel according to the view model's CurrentState. The mapping is reapplied on every
 * PropertyChanged event and once at construction, and SaveState hands persistence to the model's
 * Save.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.Interfaces;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
	/// <summary>
	/// Interaction logic for JiraIssueTypesToReqProDocTypeSelectionPage.xaml
	/// </summary>
	public partial class JiraIssueTypesToReqProDocTypeSelectionPage : ISaveState
	{
	    private JiraIssueTypesToReqProDocTypesViewModel _model;
        internal JiraIssueTypesToReqProDocTypeSelectionPage(JiraIssueTypesToReqProDocTypesViewModel model)
		{
			InitializeComponent();
			_model = model;
			_model.PropertyChanged += (sender, args) => { SetStageManager(); };
			DataContext = _model;
			SetStageManager();
		}

        /// <summary>
        /// Only one visual state is active in the group, so entering one collapses the panel shown
        /// by the previous state; an unlisted state leaves the display unchanged.
        /// </summary>
        private void SetStageManager()
        {
            if (_model.CurrentState == JiraIssueTypesToReqProDocTypesViewModel.State.Input)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if (_model.CurrentState == JiraIssueTypesToReqProDocTypesViewModel.State.Connecting)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusConnecting", true);
            }
            else if (_model.CurrentState == JiraIssueTypesToReqProDocTypesViewModel.State.Failed)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusFailed", true);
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
