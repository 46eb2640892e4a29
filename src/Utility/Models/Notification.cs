/*
 * Message carried over the notification pipe. Both fields are nullable, so one message can update
 * either status or both, and the enums travel as their names.
 */
using System.Text.Json.Serialization;

namespace Utility.Models
{
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public enum AgentStatus
    {
        Waiting,
        Online,
        Offline
    }

    public static class OverallProtectionStatus
    {
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public enum Status
        {
            WaitingOptIn,
            Protected,
            AtRisk
        }
    }

    public class Notification
    {
        /// <summary>
        /// Null means the message does not carry this status; the view models then keep their
        /// current value.
        /// </summary>
        public AgentStatus? AgentStatus { get; set; }
        public OverallProtectionStatus.Status? ProtectionStatus { get; set; }
    }
}
