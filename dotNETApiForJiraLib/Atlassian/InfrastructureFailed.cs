/*
 * Exception that wraps a lower-level failure and exposes it through InfrastructureException.
 */
using System;

namespace dotNETApiForJiraLib.Atlassian
{
    public class InfrastructureFailed : Exception
    {
        private Exception _infraException = null;

        /// <summary>
        /// The wrapped exception is kept in its own field and not passed to the base class, and
        /// null is rejected.
        /// </summary>
        internal InfrastructureFailed(Exception infrastructure)
        {
            if (infrastructure == null)
            {
                throw new ArgumentException("infrastructure");
            }
            _infraException = infrastructure;
        }

        public Exception InfrastructureException { get { return _infraException; } }
    }
}
