/*
 * Two tray view models that each take Notification messages from the default messenger. Each
 * copies only its own status field and keeps the old value when the field is null. The generated
 * Status property raises PropertyChanged, and ToString gives the tray text built from it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Utility.Models;

namespace VOneAgentConsoleTray.ViewModels
{
    public partial class TrayIconViewModel : ObservableObject, IRecipient<Notification>
    {
        [ObservableProperty]
        private AgentStatus _status;

        public TrayIconViewModel(AgentStatus status)
        {
            _status = status;
            // The weak-reference messenger does not keep this object alive by being registered.
            WeakReferenceMessenger.Default.Register(this);
        }

        public void Receive(Notification message)
        {
            // For example, a message with only ProtectionStatus set leaves this Status unchanged
            // and raises no change.
            Status = message.AgentStatus ?? Status;
        }

        public override string ToString()
        {
            return $"Agent: {Status}";
        }
    }

    public partial class TrayIconOptInViewModel : ObservableObject, IRecipient<Notification>
    {
        [ObservableProperty]
        private OverallProtectionStatus.Status _status;

        public TrayIconOptInViewModel(OverallProtectionStatus.Status status)
        {
            _status = status;
            WeakReferenceMessenger.Default.Register(this);
        }

        public void Receive(Notification message)
        {
            Status = message.ProtectionStatus ?? Status;
        }

        public override string ToString()
        {
            return $"Protection: {Status}";
        }
    }
}
