/*
 * Passes a notification to the messenger on the application's dispatcher thread, so recipients
 * change bound properties on the UI thread. InvokeAsync does not wait for delivery.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using Utility.Models;

namespace VOneAgentConsoleTray.ViewModels
{
    public static class NotificationHandler
    {
        public static void HandleNotification(Application app, Notification notification)
        {
            app.Dispatcher.InvokeAsync(() => WeakReferenceMessenger.Default.Send(notification));
        }
    }
}
