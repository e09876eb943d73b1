/*
 * Keeps the import progress page in step with the view model: each PropertyChanged event reruns a
 * mapping from CurrentState to one of the gridImport visual states, and each of those makes
 * exactly one progress or result panel visible. All panels start collapsed, and leaving a state
 * stops its storyboard, so only the current stage's panel shows.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
	/// <summary>
	/// Interaction logic for ImportPage.xaml
	/// </summary>
	public partial class ImportPage
	{
		private ReqProImportViewModel _model;
		internal ImportPage(ReqProImportViewModel model)
		{
			InitializeComponent();
			_model = model;
			_model.PropertyChanged += (sender, args) => { SetStageManager(); };
			DataContext = _model;
			// Applies the state the model already has, since no change event may come before the
			// page is shown.
			SetStageManager();
		}

		private void SetStageManager()
		{
			// States are checked in stage order; a state that matches no branch leaves the last
			// shown panel in place.
			if (_model.CurrentState == ReqProImportViewModel.State.Preparing)
			{
				VisualStateManager.GoToElementState(gridImport, "StatusPreparing", true);
			}
			else if (_model.CurrentState == ReqProImportViewModel.State.CreatingIssues)
			{
				VisualStateManager.GoToElementState(gridImport, "StatusCreatingIssues", true);
			}
            else if (_model.CurrentState == ReqProImportViewModel.State.CreatingDocs)
            {
                VisualStateManager.GoToElementState(gridImport, "StatusCreatingDocs", true);
            }
            else if (_model.CurrentState == ReqProImportViewModel.State.CreatingLinks)
            {
                VisualStateManager.GoToElementState(gridImport, "StatusCreatingLinks", true);
            }
            else if (_model.CurrentState == ReqProImportViewModel.State.CreatingFolders)
            {
                VisualStateManager.GoToElementState(gridImport, "StatusCreatingFolders", true);
            }
            else if (_model.CurrentState == ReqProImportViewModel.State.CreatingReport)
            {
                VisualStateManager.GoToElementState(gridImport, "StatusCreatingReport", true);
            }
            else if (_model.CurrentState == ReqProImportViewModel.State.Finished)
			{
				VisualStateManager.GoToElementState(gridImport, "StatusFinished", true);
			}
			else if (_model.CurrentState == ReqProImportViewModel.State.Failed)
			{
				VisualStateManager.GoToElementState(gridImport, "StatusFailed", true);
			}
		}

	}
}
