using ReqPro2RequirementsContracts;

namespace ReqPro2RequirementsServices_1_7
{
    public class Creator
    {
        /// <summary>
        /// Create the default service object
        /// 
        /// @return an instance of IServices
        /// </summary>
        public static IServices Create()
        {
            return new ReqPro2RequirementsServices.Service();
        }
    }
}
