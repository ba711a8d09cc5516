// Stand-in for the Microsoft.Azure.NotificationHubs package, which no registry serves here: a plain
// stand-in of the Azure notification hub. It delivers to the console, nothing else.
using System;
using System.Threading.Tasks;

namespace Microsoft.Azure.NotificationHubs
{
    public class NotificationHubClient
    {
        private readonly string hubName;

        private NotificationHubClient(string hubName)
        {
            this.hubName = hubName;
        }

        public static NotificationHubClient CreateClientFromConnectionString(string connectionString, string notificationHubPath)
        {
            return new NotificationHubClient(notificationHubPath);
        }

        public Task SendGcmNativeNotificationAsync(string jsonPayload)
        {
            Console.WriteLine("Notification hub " + hubName + ": " + jsonPayload);
            return Task.CompletedTask;
        }
    }
}
