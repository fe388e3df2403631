/*
 * Connects at construction, over a .NET Remoting IPC channel, to a remote object and forwards
 * arrays of multi-pen data to it. The constructor registers a client IpcChannel with security on,
 * registers the well-known client type and gets a proxy for the fixed ipc URI. If any of these
 * steps throws, the exception is swallowed and service stays null. remoteInvoke calls the proxy
 * only when service is set and swallows call failures, so callers never learn whether the data
 * arrived.
 */
using System;
using System.Security.Policy;
using System.Timers;
using System.Security;
using System.Security.Permissions;
using System.Management;
using System.Reflection.Emit;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Contexts;
using System.Runtime.Remoting.Metadata;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Remoting.Services;


namespace com.dormetro.iw_driver
{
    public class IPC_Client
    {
        /// <summary>
        /// Null when constructor setup failed; remoteInvoke checks this before each call.
        /// </summary>
        IPC.RemoteObject service;

        [SecurityPermissionAttribute(SecurityAction.Demand)]
        public IPC_Client()
        { 
            try
            {             
                var clientChannel = new IpcChannel() ;
                // The second argument enables channel security; a failed registration goes to the
                // catch and leaves service null.
                ChannelServices.RegisterChannel(clientChannel, true);
                RemotingConfiguration.RegisterWellKnownClientType(typeof(IPC.RemoteObject), "ipc://DORMETRO_Annotator_Ch/RemoteObject.rem");
                service = (IPC.RemoteObject)Activator.GetObject(typeof(IPC.RemoteObject), "ipc://DORMETRO_Annotator_Ch/RemoteObject.rem");

            }
            catch(Exception) {
            }
        }

        private static int counter = 0;

        public void remoteInvoke(IPC.MultiPenData[] multiPenData)
        {
            try
            {
            if (service != null)
               service.MultiPenData(multiPenData);

            }
            catch (Exception)
            {
            }

        }


    }
}
