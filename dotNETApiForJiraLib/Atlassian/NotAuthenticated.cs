/*
 * Carries no message or data; callers recognise it by its type.
 */
using System;

namespace dotNETApiForJiraLib.Atlassian
{
    public class NotAuthenticated : Exception
    {
        public NotAuthenticated()
        {
        }
    }
}
