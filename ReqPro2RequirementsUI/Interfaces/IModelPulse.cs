/*
 * Contract for objects that App calls Pulse on repeatedly through the UI dispatcher.
 */
namespace ReqPro2RequirementsUI.Interfaces
{
    public interface IModelPulse
    {
        void Pulse();
    }
}
