using System;

namespace ReqPro2RequirementsContracts
{
    /// <summary>
    /// the ReqPro application found on the machine, with the version of its type library
    /// </summary>
    public class Application
    {
        public enum Version
        {
            ReqPro_1_6,
            ReqPro_1_7
        }

        private readonly object _instance;
        private readonly Version _ver;

        public Application(Version ver, object instance)
        {
            if (instance == null)
            {
                throw new ArgumentException("instance");
            }
            _ver = ver;
            _instance = instance;
        }

        /// <summary>
        /// the application's COM object
        /// </summary>
        public object Instance
        {
            get { return _instance; }
        }

        public Version Ver
        {
            get { return _ver; }
        }
    }
}
