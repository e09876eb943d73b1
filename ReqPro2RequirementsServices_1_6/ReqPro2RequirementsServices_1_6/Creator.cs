/*
 * Hands callers the services contract, typed as the interface rather than its concrete class.
 */
namespace ReqPro2RequirementsServices_1_6
{
    public class Creator
    {
        public static ReqPro2RequirementsContracts.IServices Create()
        {
            // Each call builds a new instance; nothing is cached or shared.
            return new ReqPro2RequirementsServices.Service();
        }
    }
}
