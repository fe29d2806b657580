/*
 * Adds a WCF client message inspector through an endpoint behavior. Each outgoing message gets a
 * Basic Authorization SOAP header built from the client credentials and is logged. Incoming
 * replies are logged only when their body is a getParamResponse. Each logged message gets its own
 * new thread, which resolves the logger from the IoC container. The latest reply is kept in a
 * static field shared by all inspectors.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;
using System.IO;
using System.Xml.Linq;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.Threading;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using GallaTix.Common;

namespace GallaTix.Extensions.Default
{
    public class WcfLoggingMessageInspector : IClientMessageInspector
    {
        private readonly ClientCredentials _clientCredentials;

        public WcfLoggingMessageInspector(ClientCredentials clientCredentials)
        {
            _clientCredentials = clientCredentials;
        }

        internal static Message _request;
        internal static Message _reply;

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            // The text is captured before the header is added, so the logged request does not
            // contain the credentials.
            string requestText = request.ToString();
            AddAuthorizationHeader(request);
            var threadStart = new ParameterizedThreadStart(LogMessage);
            var thread = new Thread(threadStart);
            thread.Start(requestText);
            // No correlation state is returned, so AfterReceiveReply receives null.
            return null;
        }

        private void AddAuthorizationHeader(Message request)
        {
            // The value is "Basic " plus Base64 of ASCII "user:password"; e.g. user "a" and
            // password "b" give "Basic YTpi". It goes in as a SOAP message header with an empty
            // namespace, not an HTTP header.
            string authInfo = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(_clientCredentials.UserName.UserName + ":" + _clientCredentials.UserName.Password));
            MessageHeader authHeader = MessageHeader.CreateHeader("Authorization", "", authInfo);
            request.Headers.Add(authHeader);
        }

        private void LogMessage(object message)
        {
            // Runs on the logging thread, so the logger is resolved there for each message.
            var logger = IoC.Container.Resolve<IGallaTixLogger>();
            logger.Debug(message.ToString());
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
            // Stored in a static field, so each reply overwrites the previous one across all
            // inspector instances.
            _reply = reply;
            if (SoapMessageTypeExists(reply.ToString(), "getParamResponse"))
            {
                var threadStart = new ParameterizedThreadStart(LogMessage);
                var thread = new Thread(threadStart);
                thread.Start(reply.ToString());
            }
        }

        /// <summary>
        /// True only when the SOAP Body's direct child is the named element in the "urn:gallatix"
        /// namespace. Parse errors of any kind yield false. DTDs are prohibited and no resolver is
        /// used, so external entities are never fetched.
        /// </summary>
        public bool SoapMessageTypeExists(string reply, string soapMessageType)
        {
            var returner = false;
            try
            {
                var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
                XDocument xdoc;
                using (var reader = XmlReader.Create(new StringReader(reply), settings))
                {
                    xdoc = XDocument.Load(reader);
                }

                var nsManager = new XmlNamespaceManager(new NameTable());
                nsManager.AddNamespace("SOAP-ENV", "http://schemas.xmlsoap.org/soap/envelope/");
                nsManager.AddNamespace("ess", "urn:gallatix");

                var element = xdoc.XPathSelectElement(string.Format("/SOAP-ENV:Envelope/SOAP-ENV:Body/ess:{0}", soapMessageType), nsManager);

                // The XPath requires the Envelope root in the SOAP 1.1 namespace, so a SOAP 1.2
                // envelope never matches.
                returner = element != null;
            }
            catch { }
            return returner;
        }
    }

    public class WCFLoggingInspectorBehavior : IEndpointBehavior
    {
        private readonly ClientCredentials _clientCredentials;

        public WCFLoggingInspectorBehavior(ClientCredentials clientCredentials)
        {
            _clientCredentials = clientCredentials;
        }

        public void Validate(ServiceEndpoint endpoint)
        {
        }

        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
        {

        }

        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
        {
            // The inspector receives the credentials the behavior was created with; the other
            // three behavior methods do nothing.
            clientRuntime.MessageInspectors.Add(new WcfLoggingMessageInspector(_clientCredentials));
        }
    }
}
