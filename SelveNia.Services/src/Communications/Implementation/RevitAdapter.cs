/*
 * Sends commands and queries to a Revit plugin over a duplex WCF named-pipe channel, sharing one
 * lazily created proxy guarded by a lock. SetResponseCallback must run before the first call that
 * builds the channel factory, because CreateChannelFactory wraps that callback context and throws
 * without it, and the factory is built only once. One-way commands run on a background task, while
 * the three data queries block the caller. A CommunicationException clears the cached proxy so the
 * next call opens a fresh channel, and the queries then return null.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using VALVITRA.GlobalsForRevit;
using SelveNia.Services.Utility;

namespace SelveNia.Services.Communications.Implementation
{
    /// <summary>
    /// Adapter for encapsulating communications handling with the Revit plugin server.
    /// </summary>
    public class RevitAdapter : IRevitAdapter
    {
        /// <summary>
        /// Serialises creation and reset of _connectorProxy, since background tasks and callers may
        /// touch it at once.
        /// </summary>
        private readonly object _connectorProxyLock = new object();

        private const string EndPointBaseAddress = "net.pipe://localhost";
        private const string EndPointPipeName = "VALVITRARevitConnector";
        /// <summary>
        /// Set by SetResponseCallback and read only when the default factory is first built.
        /// </summary>
        private InstanceContext _revitCallbackInstanceContext;
        private readonly Lazy<IChannelFactory<IRevitConnector>> _channelFactory;
        private IRevitConnector _connectorProxy;
        private readonly string _pid;

        public RevitAdapter()
        {
            // ExecutionAndPublication builds a single factory even if several threads make their
            // first call together; if creation throws, Lazy rethrows that same exception on every
            // later use.
            _channelFactory = new Lazy<IChannelFactory<IRevitConnector>>(CreateChannelFactory, LazyThreadSafetyMode.ExecutionAndPublication);
            _pid = RevitApp.RevitProcessId;
        }

        /// <summary>
        /// Lets unit tests supply their own channel factory.
        /// </summary>
        /// <param name="channelFactoryMock"></param>
        internal RevitAdapter(IChannelFactory<IRevitConnector> channelFactoryMock)
        {
            // The supplied factory is used as is, so no response callback is needed; the empty pid
            // drops the process segment from the address.
            _channelFactory = new Lazy<IChannelFactory<IRevitConnector>>(() => channelFactoryMock, LazyThreadSafetyMode.ExecutionAndPublication);
            _pid = string.Empty;
        }

        private IChannelFactory<IRevitConnector> ChannelFactory
        {
            get
            {
                return _channelFactory.Value;
            }
        }

        private IRevitConnector RevitConnectorProxy
        {
            get
            {
                IRevitConnector connectorProxy;
                lock (_connectorProxyLock)
                {
                    if (_connectorProxy == null)
                    {
                        // Yes... this is intended behavior.
                        var revitConnectorFactory = ChannelFactory as DuplexChannelFactory<IRevitConnector>;
                        // A duplex factory already carries its endpoint from CreateChannelFactory;
                        // any other factory gets the address passed explicitly.
                        _connectorProxy = revitConnectorFactory != null ? revitConnectorFactory.CreateChannel() : ChannelFactory.CreateChannel(new EndpointAddress(GetEndpointAddress()));
                    }

                    // Reading into a local inside the lock returns a usable reference even if
                    // another thread nulls the field right after.
                    connectorProxy = _connectorProxy;
                }

                return connectorProxy;
            }

            set
            {
                lock (_connectorProxyLock)
                {
                    // Assigning null is how the failure handlers force the next getter call to
                    // open a new channel.
                    _connectorProxy = value;
                }
            }
        }

        public static IEnumerable<string> AvailableCommands
        {
            get
            {
                return typeof(RevitAction).GetEnumNames();
            }
        }

        public void SetResponseCallback(IRevitCallback responseCallback)
        {
            var instanceContext = new InstanceContext(responseCallback);
            // The atomic swap publishes the context to other threads; it only takes effect if the
            // factory has not been created yet.
            Interlocked.Exchange(ref _revitCallbackInstanceContext, instanceContext);
        }

        public void DoRevitAction<T>(RevitAction action, T dataObj, IRevitDataExporter<T> exporter) where T : IRevitExportable
        {
            TryAsyncWithReconnect(() =>
            {
                // The exporter runs inside the background task, so its work also happens off the
                // caller's thread.
                RevitConnectorProxy.DoCommand(action, exporter.ExportData(dataObj));
            });
        }

        public string GetRevitData(RevitAction action)
        {
            try
            {
                // Blocks until Revit answers; on a communication failure the proxy is dropped and
                // callers receive null instead of an exception.
                return RevitConnectorProxy.GetCommand(action);
            }
            catch (CommunicationException ce)
            {
                RevitConnectorProxy = null;
                Console.Write(ce);
                return null;
            }
        }

        /// <summary>
        /// Handles failures the same way as GetRevitData: reset the proxy, write to the console,
        /// return null.
        /// </summary>
        public List<ValvitraEle> GetRevitMaterialsData(RevitAction action)
        {
            try
            {
                return RevitConnectorProxy.GetMaterialsCommand(action);
            }
            catch (CommunicationException ce)
            {
                RevitConnectorProxy = null;
                Console.Write(ce);
                return null;
            }
        }

        public List<string> GetRevitStringMaterialsData(RevitAction action)
        {
            try
            {
                return RevitConnectorProxy.GetStringMaterialsCommand(action);
            }
            catch (CommunicationException ce)
            {
                RevitConnectorProxy = null;
                Console.Write(ce);
                return null;
            }
        }

        public void SelectElementsInRevit(RevitAction action, ElementFromRevit element)
        {
            TryAsyncWithReconnect(() =>
            {
                RevitConnectorProxy.SelectElementsInRevit(action, element);
            });
        }

        public void NotifyRevitOfImportRequest(RevitAction action, string connectionString)
        {
            TryAsyncWithReconnect(() =>
            {
                RevitConnectorProxy.NotifyRevitCommand(action, connectionString);
            });
        }

        public void NotifyRevitOfStringMaterialsImportRequest(RevitAction action, string connectionString)
        {
            TryAsyncWithReconnect(() =>
            {
                RevitConnectorProxy.NotifyRevitStringMaterialsCommand(action, connectionString);
            });
        }

        public void Cancel()
        {
            // Cancelling reuses the one-way DoCommand path with the Cancel action and an empty
            // data dictionary.
            TryAsyncWithReconnect(() => RevitConnectorProxy.DoCommand(RevitAction.Cancel, new Dictionary<string, string>()));
        }

        private string GetEndpointAddress()
        {
            // Example: pid 42 puts a 42 segment between the base address and the pipe name; a
            // null, empty or whitespace pid leaves only base and pipe name.
            return !string.IsNullOrWhiteSpace(_pid) ? string.Format("{0}/{1}/{2}", EndPointBaseAddress, _pid, EndPointPipeName) : string.Format("{0}/{1}", EndPointBaseAddress, EndPointPipeName);
        }

        private ChannelFactory<IRevitConnector> CreateChannelFactory()
        {
            if (_revitCallbackInstanceContext == null)
            {
                throw new InvalidOperationException("SetResponseCallback must be used prior to creating a channel.");
            }

            // The factory binds the callback context, so Revit's one-way responses reach that
            // IRevitCallback over the same pipe.
            return new DuplexChannelFactory<IRevitConnector>(_revitCallbackInstanceContext, new NetNamedPipeBinding(), new EndpointAddress(GetEndpointAddress()));
        }

        private void TryAsyncWithReconnect(Action action)
        {
            // The task is neither returned nor awaited, so callers return at once and get no
            // completion or error signal.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    action.Invoke();
                }
                catch (CommunicationException ce)
                {
                    RevitConnectorProxy = null;
                    Console.Write(ce);
                }
            });
        }
    }
}
