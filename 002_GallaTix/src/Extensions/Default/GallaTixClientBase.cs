using System;
using System.ServiceModel;
using GallaTix.Extensions.Internal;

namespace GallaTix.Extensions.Default
{
    /// <summary>
    /// WCF client base
    /// </summary>
    public class GallaTixClientBase : ClientBase<IGallaTixWebService>
    {
        /// <summary>
        /// Constructor for the GallaTixClientBase
        /// </summary>
        /// <param name="config">The configuration value providing the cient</param>
        public GallaTixClientBase(GallaTixSearchIndexConfiguration config)
            : base(new BasicHttpBinding(BasicHttpSecurityMode.TransportCredentialOnly), new EndpointAddress(config.Url))
        {
            // Empty credentials fall back to "default", so Basic authentication always sends a
            // user name and password.
            ClientCredentials.UserName.UserName = string.IsNullOrEmpty(config.UserName) ? "default" : config.UserName;
            ClientCredentials.UserName.Password = string.IsNullOrEmpty(config.Password) ? "default" : config.Password;

            // This must be set before BuildBinding runs, because BuildBinding reads the timeouts
            // from it.
            GallaTixSearchIndexConfiguration = config;
            
            //Make sure we got the right binding types for the WCF Client (needed for multiple endpoints, set by var "config.url")
            Endpoint.Binding = BuildBinding();
            
            //Add logging support for incoming and outgoing message
            Endpoint.Behaviors.Add(new WCFLoggingInspectorBehavior(ClientCredentials));
        }
        /// <summary>
        /// Gets or sets GallaTixSearchIndexConfiguration.
        /// </summary>
        public GallaTixSearchIndexConfiguration GallaTixSearchIndexConfiguration { get; set; }

        /// <summary>
        /// This replaces the binding given to the base constructor. The endpoint scheme chooses the
        /// mode: plain http uses TransportCredentialOnly, and https uses Transport. Both use Basic
        /// credentials.
        /// </summary>
        private BasicHttpBinding BuildBinding()
        {
            var binding = new BasicHttpBinding();
            
            if ("https" != Endpoint.Address.Uri.Scheme)
            {
                binding.Security.Mode = BasicHttpSecurityMode.TransportCredentialOnly; //A condition from GallaTix Server. Changing this will raise and error
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;  
            }
            else
            {
                binding.Security.Mode = BasicHttpSecurityMode.Transport;
                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
            }

            //Sets timeout values for the HTTP binding. Value is set in configuration.
            binding.ReaderQuotas.MaxArrayLength = int.MaxValue;
            // Quotas are raised to their maximum so that large search responses are not rejected
            // by size limits.
            binding.ReaderQuotas.MaxBytesPerRead = int.MaxValue;
            binding.ReaderQuotas.MaxStringContentLength = int.MaxValue;
            binding.MaxReceivedMessageSize = Int32.MaxValue;
            binding.SendTimeout = GallaTixSearchIndexConfiguration.WcfSendTimeout;
            binding.ReceiveTimeout = GallaTixSearchIndexConfiguration.WcfReceiveTimeout;
            binding.OpenTimeout = GallaTixSearchIndexConfiguration.WcfOpenTimeout;
            binding.CloseTimeout = GallaTixSearchIndexConfiguration.WcfCloseTimeout;

            return binding;
        }
    }
}
