using System.Collections.Generic;
using System.Linq;

using RelayServices.Data;
using RelayServices.Data.Models;
using TCX.Configuration;

namespace RelayServicesHost
{
    /// <summary>
    /// AnswerCall here returns a string while IApiMethods.AnswerCall takes the same single string
    /// and returns bool. A class implementing both interfaces must implement at least one of them
    /// explicitly.
    /// </summary>
    public interface IApiMethods2
    {

        // AnswerCall + join with agent
        /// <summary>
        /// Answer call for specific device and join with agent
        /// </summary>
        string AnswerCall(string agentExtension);

        // JoinCall + join with agent
        bool JoinCall(string extension);

        // MakeCall + add phone number
        /// <summary>
        /// Make call from specific extension to specific phone number
        /// </summary>
        bool MakeCall(string dn_from, string number_to, string phone);

        // Queue status
        /// <summary>
        /// Set Agent Queue Status
        /// </summary>
        bool SetQueueStatus(string action, string agentDN, string queue);

        // Add Agent To Queue
        bool AddAgentToQueue(string queueNumber, string agentDN, string skillGroup);

        // Update Phonebook Entry
        /// <summary>
        /// Create Phonebook Entry
        /// </summary>
        string PhoneBookEntry(string action, Dictionary<string, string> propertiesToCreate);

    }


}
