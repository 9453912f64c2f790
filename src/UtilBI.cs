/*
 * Reads the service host and port from the first client endpoint in a config file that sits beside
 * this assembly. It can also rewrite every endpoint address to a new host and port.
 */
using System;
using System.IO;
using System.Xml;

namespace MMCBulkImport
{
    public static class UtilBI
    {
        public static readonly string DllPath = Path.GetDirectoryName(typeof(UtilBI).Assembly.Location);
        public static readonly string ConfigFile = Path.Combine(DllPath, UtilVS.DllName);
        /// <summary>
        /// Fields initialise in textual order: ConfigFile needs DllPath, and the endpoint fields
        /// need ConfigFile. A config with no endpoint address makes type initialisation fail.
        /// </summary>
        private static readonly Uri firstEndpoint = FirstEndpoint();
        public static string ServiceEndpointServer = firstEndpoint.Host;
        public static int ServiceEndpointPort = firstEndpoint.Port;

        private static XmlNodeList Endpoints(XmlDocument doc)
        {
            doc.Load(ConfigFile);
            return doc.SelectNodes("/configuration/system.serviceModel/client/endpoint/@address");
        }

        private static Uri FirstEndpoint()
        {
            return new Uri(Endpoints(new XmlDocument())[0].Value);
        }

        public static void ReplaceEndpoints()
        {
            XmlDocument doc = new XmlDocument();
            foreach (XmlAttribute address in Endpoints(doc))
                address.Value = new UriBuilder(address.Value) { Host = ServiceEndpointServer, Port = ServiceEndpointPort }.Uri.ToString();
            doc.Save(ConfigFile);
        }
    }
}
