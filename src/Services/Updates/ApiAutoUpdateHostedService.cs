/*
 * Periodically runs the API update check, first one minute after start and then every six hours,
 * logging each failure so the loop keeps going.
 */
namespace LanvoVik.Services.Updates
{
    public class ApiAutoUpdateHostedService : BackgroundService
    {
        private readonly ApiAutoUpdateService _updateService;

        public ApiAutoUpdateHostedService(ApiAutoUpdateService updateService)
        {
            _updateService = updateService;
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Once the token is cancelled, this delay throws, so shutdown usually ends the method
            // here or at the six-hour wait rather than at the loop test.
            await Task.Delay(TimeSpan.FromMinutes(1), stoppingToken);

            while (!stoppingToken.IsCancellationRequested)
            {
                try
                {
                    await _updateService.CheckDownloadAndTriggerAsync();
                }
                catch (Exception ex)
                {
                    Serilog.Log.Error(ex, "Scheduled API update check failed.");
                }

                await Task.Delay(TimeSpan.FromHours(6), stoppingToken);
            }
        }
    }
}
