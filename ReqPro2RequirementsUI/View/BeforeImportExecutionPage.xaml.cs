/*
 * Wizard page that only hosts its XAML view: it lets the user go back or forward but offers no
 * cancel, and its Cancel does nothing.
 */
using System.Windows;
using System.Windows.Controls;
using ReqPro2RequirementsUI.Model;
using ReqPro2RequirementsUI.ViewModel;
using ReqPro2RequirementsContracts;
using ReqPro2RequirementsUI.Interfaces;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for BeforeImportExecutionPage.xaml
    /// </summary>
    public partial class BeforeImportExecutionPage : Page, IWizard
    {
        public BeforeImportExecutionPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false, matching the empty Cancel below, which has nothing to stop.
        /// </summary>
        public bool CanCancel()
        {
            return false;
        }

        public bool CanBack()
        {
            return true;
        }

        public bool CanNext()
        {
            return true;
        }

        public void Cancel()
        {

        }
    }
}
