using System.Collections.Generic;
using ReqPro1_6;

namespace ReqPro2RequirementsServices
{
    static class RequirementExtensions
    {
        /// <summary>
        /// the requirement read through the ReqPro 1.6 type library
        /// </summary>
        public static OARequirement AsRequirement(this ReqPro2RequirementsContracts.Requirement requirement)
        {
            return new OARequirement((ReqPro1_6.Requirement)requirement.Instance);
        }
    }

    /// <summary>
    /// a requirement's identifier and its trace attribute
    /// </summary>
    class OARequirement
    {
        private readonly ReqPro1_6.Requirement _req;

        public OARequirement(ReqPro1_6.Requirement req)
        {
            _req = req;
        }

        /// <summary>
        /// the tag that identifies the requirement
        /// </summary>
        public string Identifier
        {
            get { return _req.Tag; }
        }

        /// <summary>
        /// the tags of the requirements traced to, separated by spaces
        /// </summary>
        public OAValue OATrace(enumAttributeLinkType linkType)
        {
            var tags = new List<string>();
            foreach (Relationship trace in _req.TracesTo)
            {
                tags.Add(trace.DestinationRequirement.Tag);
            }
            return new OAValue(string.Join(" ", tags));
        }
    }

    class OAValue
    {
        public OAValue(string value)
        {
            Value = value;
        }

        public string Value { get; private set; }
    }
}
