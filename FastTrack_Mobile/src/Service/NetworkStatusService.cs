using System;
using System.Threading.Tasks;
using CalneZa.Model;
using Xamarin.Forms;

namespace FastTrack_Mobile.Service
{
    /// <summary>
    /// Watches whether the server can be reached, checking every 15 seconds while started. When it
    /// becomes reachable again the pending records are sent.
    /// </summary>
    public class NetworkStatusService
    {
        public static NetworkStatusService Instance => _sharedService.Value;
        private static readonly Lazy<NetworkStatusService> _sharedService = new Lazy<NetworkStatusService>(() => new NetworkStatusService());

        private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(15);

        /// <summary>
        /// Counts the starts, so that a timer left over from an earlier start ends itself.
        /// </summary>
        private int _monitorGeneration;
        private bool _monitoring;

        public bool NetworkConnectionAvailable { get; private set; } = true;

        public void StartMonitor()
        {
            if (_monitoring)
                return;
            _monitoring = true;
            int generation = ++_monitorGeneration;
            CheckAsync().FireAndForgetAsync();
            Device.StartTimer(CheckInterval, () =>
            {
                if (!_monitoring || generation != _monitorGeneration)
                    return false;
                CheckAsync().FireAndForgetAsync();
                return true;
            });
        }

        public void StopMonitor()
        {
            _monitoring = false;
        }

        private async Task CheckAsync()
        {
            bool available = await FTApiService.Instance.Ping();
            bool cameBack = available && !NetworkConnectionAvailable;
            NetworkConnectionAvailable = available;
            if (cameBack)
            {
                GlobalRecordService.Instance.SendRecords();
            }
        }
    }
}
