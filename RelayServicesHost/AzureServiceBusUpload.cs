using Microsoft.Azure.ServiceBus;
using System;
using System.Text;
using System.Threading.Tasks;

namespace RelayServicesHost
{
    /// <summary>
    /// Sends numberOfMessages text messages to the queue read by AzureServiceBusDownload.
    /// </summary>
    public class AzureServiceBusUpload
    {
        // Connection String for the namespace can be obtained from the Azure portal under the 
        // 'Shared Access policies' section.
        const string ServiceBusConnectionString = "Endpoint=sb://relay-bus.example/;SharedAccessKeyName=RootManageSharedAccessKey;SharedAccessKey=<shared-access-key>";
        const string QueueName = "lanvolixupload";
        static IQueueClient queueClient;
        /// <summary>
        /// Produces the bodies "Message 0" through "Message 9".
        /// </summary>
        const int numberOfMessages = 10;

        public static async Task ServiceBusStart()
        {
            queueClient = new QueueClient(ServiceBusConnectionString, QueueName);

            await SendMessagesAsync(numberOfMessages);

            await queueClient.CloseAsync();
        }

        static async Task SendMessagesAsync(int numberOfMessagesToSend)
        {
            // A failed send stops the loop. The error is written to the console and not rethrown,
            // so ServiceBusStart goes on to its close.
            try
            {
                for (var i = 0; i < numberOfMessagesToSend; i++)
                {
                    // Create a new message to send to the queue
                    string messageBody = $"Message {i}";
                    var message = new Message(Encoding.UTF8.GetBytes(messageBody));

                    // Send the message to the queue
                    await queueClient.SendAsync(message);
                }

                await queueClient.CloseAsync();
            }
            catch (Exception exception)
            {
                Console.WriteLine($"{DateTime.Now} :: Exception: {exception.Message}");
            }
        }
    }
}
