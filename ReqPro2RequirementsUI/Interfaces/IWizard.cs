/*
 * Contract with three queries on whether cancel, back and next are allowed, plus Cancel.
 */
namespace ReqPro2RequirementsUI.Interfaces
{
    interface IWizard
    {
        bool CanCancel();
        bool CanBack();
        bool CanNext();

        void Cancel();
    }
}
