/*
 * Internal contract with one parameterless SaveState method that returns nothing.
 */
namespace ReqPro2RequirementsUI.Interfaces
{
    internal interface ISaveState
    {
        void SaveState();
    }
}
