/*
 * Toggles the project check page between its input panel and a progress bar by the CurrentState of
 * a JiraProjectInR4JCheckModel, reapplied on each model property change.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
	/// <summary>
	/// Interaction logic for JiraProjectInR4JCheckPage.xaml
	/// </summary>
	public partial class JiraProjectInR4JCheckPage
	{
	    private JiraProjectInR4JCheckModel _model;
        internal JiraProjectInR4JCheckPage(JiraProjectInR4JCheckModel model)
		{
			InitializeComponent();
			_model = model;
			_model.PropertyChanged += (sender, args) => { SetStateManager(); };
			DataContext = _model;
			// Run once so the page reflects the model's state before any change event.
			SetStateManager();
		}

        private void SetStateManager()
        {
            if (_model.CurrentState == JiraProjectInR4JCheckModel.State.Input)
            {
                VisualStateManager.GoToElementState(gridInputs, "StatusInput", true);
            }
            else if (_model.CurrentState == JiraProjectInR4JCheckModel.State.Failed)
            {
                VisualStateManager.GoToElementState(gridInputs, "StatusInput", true);
            }
            else if (_model.CurrentState == JiraProjectInR4JCheckModel.State.Connecting)
            {
                VisualStateManager.GoToElementState(gridInputs, "StatusConnecting", true);
            }
        }

	    public void SaveState()
	    {
	    }
	}
}
