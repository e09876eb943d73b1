/*
 * Switches the report page between viewing and saving visuals according to its view model. The
 * model is the data context, and the state is applied again at construction and after every
 * property change the model raises.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for ReportPage.xaml
    /// </summary>
    public partial class ReportPage : Page
    {
        ReportViewModel _model;

        internal ReportPage(ReportViewModel model)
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
            // Only Viewing and Saving are mapped; any other state keeps the last visual state.
            if( _model.CurrentState == ReportViewModel.State.Viewing )
            {
                VisualStateManager.GoToElementState(gridView, "StatusViewing", true);
            }
            else if( _model.CurrentState == ReportViewModel.State.Saving )
            {
                VisualStateManager.GoToElementState(gridView, "StatusSaving", true);
            }
        }
    }
}
