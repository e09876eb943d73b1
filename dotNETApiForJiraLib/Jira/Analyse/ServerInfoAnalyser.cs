/*
 * Reads baseUrl, version and serverTitle from the "data" element under the response root into a
 * new ServerInfo, copying each text only when that element exists.
 */
using System;
using System.Xml;
using dotNETApiForJiraLib.Jira.Data;

namespace dotNETApiForJiraLib.Jira.Analyse
{
    internal static class ServerInfoAnalyser
    {
        public static ServerInfo Analyse(XmlDocument doc)
        {
            if (doc == null)
                throw new ArgumentException("doc");

            ServerInfo info = new ServerInfo();

            XmlNode node = doc.DocumentElement.SelectSingleNode("data/baseUrl");
            if (node != null)
                info.BaseUrl = node.InnerText;

            node = doc.DocumentElement.SelectSingleNode("data/version");
            if (node != null)
                info.Version = node.InnerText;

            node = doc.DocumentElement.SelectSingleNode("data/serverTitle");
            if (node != null)
                info.ServerTitle = node.InnerText;

            // A response that has none of the three elements still yields a ServerInfo, holding
            // only default values, rather than null.
            return info;
        }
    }
}
