// Stand-in for Windows.ApplicationModel.AppService: a connection on which a client's message is
// relayed to the app service task and the task's response handed back.
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;

namespace Windows.ApplicationModel.AppService
{
    public sealed class AppServiceTriggerDetails
    {
        public AppServiceTriggerDetails(string name, AppServiceConnection connection)
        {
            Name = name;
            AppServiceConnection = connection;
        }

        public string Name { get; }

        public AppServiceConnection AppServiceConnection { get; }
    }

    public sealed class AppServiceConnection
    {
        public event TypedEventHandler<AppServiceConnection, AppServiceRequestReceivedEventArgs> RequestReceived;

        /// <summary>
        /// The client's side: relays the message to the service and returns its response, or null
        /// when no service handles requests on this connection.
        /// </summary>
        public async Task<ValueSet> SendMessageAsync(ValueSet message)
        {
            var handler = RequestReceived;
            if (handler == null)
            {
                return null;
            }

            var request = new AppServiceRequest();
            handler(this, new AppServiceRequestReceivedEventArgs(request));
            return await request.Response.Task;
        }
    }

    public sealed class AppServiceRequest
    {
        internal readonly TaskCompletionSource<ValueSet> Response = new TaskCompletionSource<ValueSet>();

        public Task SendResponseAsync(ValueSet message)
        {
            Response.TrySetResult(message);
            return Task.CompletedTask;
        }
    }

    public sealed class AppServiceDeferral
    {
        public void Complete()
        {
        }
    }

    public sealed class AppServiceRequestReceivedEventArgs
    {
        internal AppServiceRequestReceivedEventArgs(AppServiceRequest request)
        {
            Request = request;
        }

        public AppServiceRequest Request { get; }

        public AppServiceDeferral GetDeferral()
        {
            return new AppServiceDeferral();
        }
    }
}
