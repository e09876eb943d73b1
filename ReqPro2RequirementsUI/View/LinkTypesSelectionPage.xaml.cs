/*
 * Drives the link type selection page's visuals from its view model's state and lets the wizard
 * tell the model to save. The constructor binds the page to the model and subscribes to
 * PropertyChanged. It then applies the current state once, so the page shows the right visuals
 * before any change is raised.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.ViewModel;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for LinkTypesSelectionPage.xaml
    /// </summary>
    public partial class LinkTypesSelectionPage : Page, Interfaces.ISaveState
    {
        JiraLinkTypesViewModel _model;

        internal LinkTypesSelectionPage(JiraLinkTypesViewModel model)
        {
            InitializeComponent();

            _model = model;
            // Any property change reruns the state mapping, not only a change to CurrentState.
            _model.PropertyChanged += (sender, args) =>
            {
                SetStageManager();
            };
            this.DataContext = _model;

            SetStageManager();   
        }

        private void SetStageManager()
        {
            // Failed uses the same StatusInput visuals as Input. Any state not listed here leaves
            // the current visuals unchanged.
            if( _model.CurrentState == JiraLinkTypesViewModel.State.Input)
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if( _model.CurrentState == JiraLinkTypesViewModel.State.Failed )
            {
                VisualStateManager.GoToElementState(gridInput, "StatusInput", true);
            }
            else if( _model.CurrentState == JiraLinkTypesViewModel.State.Connecting )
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
