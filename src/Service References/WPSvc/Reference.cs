//------------------------------------------------------------------------------
// Service reference WPSvc: the proxy of the trip web service (Service1), event-based as
// the phone's service references are: XxxAsync starts a call, XxxCompleted brings its
// Result or Error back on the thread that started it.
//------------------------------------------------------------------------------
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace GeoWatcher.WPSvc
{
    #region data contracts

    /// <summary>
    /// The namespace and the property names, which DataMember uses as the element names, make up
    /// the wire format, so they must match the service's own contract for serialization to work.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/WPService")]
    public class RTleg
    {
        [DataMember] public string emailaddress { get; set; }
        [DataMember] public int legnum { get; set; }
        [DataMember] public double latitude { get; set; }
        [DataMember] public double longitude { get; set; }
        [DataMember] public double altitude { get; set; }
        [DataMember] public DateTimeOffset TStamp { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/WPService")]
    public class RTReturn
    {
        [DataMember] public int legnum { get; set; }
    }

    /// <summary>
    /// Wire form of a trip, next to TripLocker: each TripLegModel_s leg carries plain latitude,
    /// longitude, altitude and speed doubles instead of a GeoCoordinate.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/WPService")]
    public class TripLocker_s
    {
        [DataMember] public ObservableCollection<TripLegModel_s> BreadCrums { get; set; }
    }

    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/WPService")]
    public class TripLegModel_s
    {
        [DataMember] public DateTimeOffset TimeStamp { get; set; }
        [DataMember] public double latitude { get; set; }
        [DataMember] public double longitude { get; set; }
        [DataMember] public double altitude { get; set; }
        [DataMember] public double speed { get; set; }
        [DataMember] public string ourDirection { get; set; }
    }

    #endregion

    #region contract

    /// <summary>
    /// ConfigurationName is the contract name that ConfiguredEndpoint matches against the contract
    /// attribute of an endpoint in ServiceReferences.ClientConfig.
    /// </summary>
    [ServiceContract(ConfigurationName = "WPSvc.IService1")]
    public interface IService1
    {
        [OperationContract]
        Task<string> SimpleTestAsync(string s);

        [OperationContract]
        Task<ObservableCollection<RTReturn>> ReceiveTripDatasAsync(ObservableCollection<RTleg> legs);

        [OperationContract]
        Task DeleteRTRecsAsync(string emailaddress);

        [OperationContract]
        Task SendEmailAsync(string from, string to, string subject, string body);

        [OperationContract]
        Task<string> ProcessTripLockerAsync(string emailaddress, TripLocker_s trip, string tripDistance, string tripTime, string avgSpeed, string tripName);
    }

    #endregion

    #region completed event args

    public class ServiceCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        private readonly T result;

        /// <summary>
        /// Cancelled is always false and UserState null, since the base constructor is given false
        /// and null.
        /// </summary>
        public ServiceCompletedEventArgs(T result, Exception error) : base(error, false, null)
        {
            this.result = result;
        }

        public T Result
        {
            get
            {
                // Throws a TargetInvocationException wrapping Error when the call failed, so a
                // handler checks e.Error before it reads Result.
                RaiseExceptionIfNecessary();
                return result;
            }
        }
    }

    public class SimpleTestCompletedEventArgs : ServiceCompletedEventArgs<string>
    {
        public SimpleTestCompletedEventArgs(string result, Exception error) : base(result, error) { }
    }

    public class ReceiveTripDataCompletedEventArgs : ServiceCompletedEventArgs<RTReturn>
    {
        public ReceiveTripDataCompletedEventArgs(RTReturn result, Exception error) : base(result, error) { }
    }

    public class ReceiveTripDatasCompletedEventArgs : ServiceCompletedEventArgs<ObservableCollection<RTReturn>>
    {
        public ReceiveTripDatasCompletedEventArgs(ObservableCollection<RTReturn> result, Exception error) : base(result, error) { }
    }

    public class ProcessTripLockerCompletedEventArgs : ServiceCompletedEventArgs<string>
    {
        public ProcessTripLockerCompletedEventArgs(string result, Exception error) : base(result, error) { }
    }

    #endregion

    /// <summary>
    /// Each public XxxAsync returns at once: the channel call runs on a pool thread, and the
    /// matching Completed event is raised later through the caller's SynchronizationContext.
    /// </summary>
    public class Service1Client : ClientBase<IService1>
    {
        // binding and address from ServiceReferences.ClientConfig
        public Service1Client() : base(ConfiguredBinding(), ConfiguredAddress()) { }

        public event EventHandler<SimpleTestCompletedEventArgs> SimpleTestCompleted;
        public event EventHandler<ReceiveTripDataCompletedEventArgs> ReceiveTripDataCompleted;
        public event EventHandler<ReceiveTripDatasCompletedEventArgs> ReceiveTripDatasCompleted;
        public event EventHandler<ProcessTripLockerCompletedEventArgs> ProcessTripLockerCompleted;

        public void SimpleTestAsync(string s)
        {
            InvokeAsync(() => Channel.SimpleTestAsync(s),
                (result, error) => Raise(SimpleTestCompleted, new SimpleTestCompletedEventArgs(result, error)));
        }

        public void ReceiveTripDatasAsync(ObservableCollection<RTleg> legs)
        {
            InvokeAsync(() => Channel.ReceiveTripDatasAsync(legs),
                (result, error) => Raise(ReceiveTripDatasCompleted, new ReceiveTripDatasCompletedEventArgs(result, error)));
        }

        public void ProcessTripLockerAsync(string emailaddress, TripLocker_s trip, string tripDistance, string tripTime, string avgSpeed, string tripName)
        {
            InvokeAsync(() => Channel.ProcessTripLockerAsync(emailaddress, trip, tripDistance, tripTime, avgSpeed, tripName),
                (result, error) => Raise(ProcessTripLockerCompleted, new ProcessTripLockerCompletedEventArgs(result, error)));
        }

        /// <summary>
        /// DeleteRTRecsAsync and SendEmailAsync start the call and return; no completed event
        /// exists for them, so the caller learns neither that they finished nor of any error.
        /// </summary>
        public void DeleteRTRecsAsync(string emailaddress)
        {
            Task.Run(() => Channel.DeleteRTRecsAsync(emailaddress));
        }

        public void SendEmailAsync(string from, string to, string subject, string body)
        {
            Task.Run(() => Channel.SendEmailAsync(from, to, subject, body));
        }

        #region plumbing

        // the call runs off the UI thread; its completion is posted back to the thread that started it
        private void InvokeAsync<T>(Func<Task<T>> call, Action<T, Exception> completed)
        {
            // SynchronizationContext.Current is null on a thread that has none; the plain
            // SynchronizationContext used then posts to the thread pool, so in that case the
            // Completed handler does not run on the calling thread.
            SynchronizationContext caller = SynchronizationContext.Current ?? new SynchronizationContext();
            // The continuation runs whatever the outcome: a faulted task gives default(T), for
            // example a null collection from ReceiveTripDatasAsync, together with the first inner
            // exception of its AggregateException.
            Task.Run(call).ContinueWith(t => caller.Post(state =>
                completed(t.IsFaulted ? default(T) : t.Result, t.IsFaulted ? t.Exception.InnerException : null), null));
        }

        private void Raise<TArgs>(EventHandler<TArgs> handler, TArgs e)
        {
            // With no subscriber the result is dropped.
            if (handler != null) handler(this, e);
        }

        private static XElement ConfiguredEndpoint()
        {
            using (var config = typeof(Service1Client).Assembly.GetManifestResourceStream("ServiceReferences.ClientConfig"))
            {
                // Descendants("endpoint") matches only endpoint elements in no XML namespace;
                // First throws an InvalidOperationException when no endpoint names the
                // WPSvc.IService1 contract.
                return XDocument.Load(config).Descendants("endpoint").First(e => (string)e.Attribute("contract") == "WPSvc.IService1");
            }
        }

        private static BasicHttpBinding ConfiguredBinding()
        {
            XElement endpoint = ConfiguredEndpoint();
            // The binding is found by matching its name attribute to the endpoint's
            // bindingConfiguration; the int and long casts below throw when an attribute is
            // missing or not a number.
            XElement binding = endpoint.Document.Descendants("binding")
                .First(b => (string)b.Attribute("name") == (string)endpoint.Attribute("bindingConfiguration"));
            // Only the two buffer limits come from the file; every other binding setting keeps the
            // BasicHttpBinding default.
            return new BasicHttpBinding
            {
                MaxBufferSize = (int)binding.Attribute("maxBufferSize"),
                MaxReceivedMessageSize = (long)binding.Attribute("maxReceivedMessageSize")
            };
        }

        private static EndpointAddress ConfiguredAddress()
        {
            // Parses the config again, so building one client loads it twice, once for the binding
            // and once for the address.
            return new EndpointAddress((string)ConfiguredEndpoint().Attribute("address"));
        }

        #endregion
    }
}
