/*
 * Shows one message, chosen from three string dependency properties, and switches the result
 * grid's visual state to match. Setting any of the three runs one shared static callback, which
 * passes the change to the instance. The instance rereads all three values, so what is shown
 * depends only on their current combination, not on which property changed.
 */
using System.Windows;
using System.Windows.Controls;

namespace ReqPro2RequirementsUI.View
{
    /// <summary>
    /// Interaction logic for MessageDisplayUC.xaml
    /// </summary>
    public sealed partial class MessageDisplayUC : UserControl
    {
        /// <summary>
        /// All three properties register the same change callback, so the choice of message is made
        /// again whenever any of them is set.
        /// </summary>
        public static readonly DependencyProperty SuccessMessageProperty =
            DependencyProperty.Register("SuccessMessage", typeof(string), typeof(MessageDisplayUC), new FrameworkPropertyMetadata(OnDependentPropertyChanged));
        public static readonly DependencyProperty ErrorMessageProperty =
           DependencyProperty.Register("ErrorMessage", typeof(string), typeof(MessageDisplayUC), new FrameworkPropertyMetadata(OnDependentPropertyChanged));
        public static readonly DependencyProperty InformationMessageProperty =
          DependencyProperty.Register("InformationMessage", typeof(string), typeof(MessageDisplayUC), new FrameworkPropertyMetadata(OnDependentPropertyChanged));

        public MessageDisplayUC()
        {
            InitializeComponent();
        }

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public string SuccessMessage
        {
            get { return (string)GetValue(SuccessMessageProperty); }
            set { SetValue(SuccessMessageProperty, value); }
        }

        public string InformationMessage
        {
            get { return (string)GetValue(InformationMessageProperty); }
            set { SetValue(InformationMessageProperty, value); }
        }

        /// <summary>
        /// Property-changed callbacks registered in metadata are static. The cast gets back the
        /// instance and ignores any other owner type.
        /// </summary>
        static void OnDependentPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            MessageDisplayUC member = obj as MessageDisplayUC;
            if (member != null)
            {
                member.OnInstancePropertyChanged(args);
            }
        }

        void OnInstancePropertyChanged(DependencyPropertyChangedEventArgs args)
        {
            try
            {
                string messageSuccess = (string)GetValue(SuccessMessageProperty);
                string messageError = (string)GetValue(ErrorMessageProperty);
                string messageInformation = (string)GetValue(InformationMessageProperty);

                string status = "StatusInfo";
                string display = string.Empty;

                // Error wins over success, and success wins over information; null or
                // whitespace-only text counts as absent. For example, ErrorMessage "x" with
                // SuccessMessage "y" shows "x" in StatusError. If all three are blank, the text is
                // cleared and StatusInfo is used.
                if (!string.IsNullOrWhiteSpace(messageError))
                {
                    status = "StatusError";
                    display = messageError;
                }
                else if (!string.IsNullOrWhiteSpace(messageSuccess))
                {
                    status = "StatusSuccess";
                    display = messageSuccess;
                }
                else if (!string.IsNullOrWhiteSpace(messageInformation))
                {
                    display = messageInformation;
                }

                tbxText.Text = display;

                // The last argument is false, so the new visual state is applied at once, without
                // transitions.
                VisualStateManager.GoToElementState(gridResult, status, false);
            }
            catch { }
        }
    }
}
