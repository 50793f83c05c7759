/*
 * Builds the notification panel UI by parsing each notification's optional JSON payload, rendering
 * each one as a card and offering a bulk dismiss. ParseNotification produces a tuple that
 * GetContentToDisplay, the preview renderer and the review-list renderer all pass on to
 * RenderNotificationShared. The shared renderer lays out icon, title, optional action button, body
 * and relative timestamp, and wires the button to a markAsRead callback supplied by each caller.
 * Panel cards mark as read and may also delete, review-list cards delete, and preview cards do
 * nothing.
 */
using TNT;
using System;
using System.Linq;
using System.Threading.Tasks;
using Tesserae;
using static TNT.T;

namespace Mosaik.Helpers
{
    public sealed class NotificationsView
    {
        /// <summary>
        /// A blank or unparsable JsonContent falls back to a null JSON, dismissible and not deleted
        /// on dismiss, so the card shows HtmlContent instead.
        /// </summary>
        private static (Schema.NotificationDetails Notification, Shared.JsonNotification? Json, bool IsDismissible, bool DeleteOnDismiss) ParseNotification(Schema.NotificationDetails notification)
        {
            if (!string.IsNullOrWhiteSpace(notification.JsonContent))
            {
                try
                {
                    var json = Shared.JsonNotification.FromJson(notification.JsonContent);
                    return (notification, json, JsonNotificationRenderer.IsDismissible(json), JsonNotificationRenderer.ShouldDeleteOnDismiss(json));
                }
                catch
                {
                    H5.Core.dom.console.log($"Failed to parse Json Notification:\n{notification.HtmlContent}");
                    return (notification, null, true, false);
                }
            }
            else
            {
                return (notification, null, true, false);
            }
        }
 
        public static IComponent GetContentToDisplay(Schema.NotificationList notificationsIfSuccessful, Exception? errorIfFailed, Action refresh, Action closePanel)
        {
            // An error takes precedence, and the notification list is not read at all in that
            // case.
            if (errorIfFailed != null)
            {
                H5.Core.dom.console.log(errorIfFailed);
                return UI.TextBlock(T.t("Error loading notifications")).Danger().PL(16).PR(16).TextCenter();
            }
            else if (notificationsIfSuccessful.MostRecent.Length == 0)
            {
                return UI.VStack().S().AlignItemsCenter().JustifyContent(ItemJustify.Center).Children(
                    UI.Image("./assets/img/icons/no-results.svg").WS().Contain().PL(32).PR(32),
                    UI.TextBlock(T.t("No unread notifications!")).TextCenter().SemiBold().PT(32)
                );
            }
 
            // ToArray parses each notification once, so the Dismiss all handler below reuses the
            // same tuples instead of re-running ParseNotification on each click.
            var parsedNotifications = notificationsIfSuccessful.MostRecent.Select(ParseNotification).ToArray();
            var notificationsToDisplay = parsedNotifications.Select(t => RenderNotification(t.Notification, t.Json, t.IsDismissible, t.DeleteOnDismiss, closePanel)).ToArray();
 
            return UI.VStack().S().ScrollY().Children(
                notificationsToDisplay,
                UI.If(notificationsIfSuccessful.MostRecent.Length == 0, UI.Raw(), UI.Button(T.t("Dismiss all")).SetIcon(UIcons.Cross, "", TextSize.Small).OnClickSpinWhile(async () =>
                {
                    // Only dismissible UIDs are sent. For example, with three notifications of
                    // which one is not dismissible, two UIDs go in one call, and refresh then
                    // rebuilds the panel.
                    if (parsedNotifications.Any(n => n.IsDismissible))
                    {
                        await API.Notifications.MarkMultipleAsRead(parsedNotifications.Where(n => n.IsDismissible).Select(n => n.Notification.UID).ToArray());
                        refresh();
                    }
                    else
                    {
                        // Reached when none of the listed notifications is dismissible.
                        UI.Toast().Information(parsedNotifications.Any() ? "The remaining Notifications can't be dismissed" : "No Notifications to dismiss");
                    }
                }))
            );
        }
 
        private static IComponent RenderNotification(Schema.NotificationDetails notification, Shared.JsonNotification? jsonNotification, bool dismissible, bool deleteOnDismiss, Action closePanel)
        {
            // The notification is marked read before the optional delete, and the checker runs
            // only after both calls finish.
            async Task MarkAsRead()
            {

                await API.Notifications.MarkAsRead(notification.UID);

                if (deleteOnDismiss) 
                {
                    await API.Notifications.DeleteNotification(notification.UID);
                }

                App.NotificationChecker.CheckImmediately();
            }

            // A non-dismissible notification gets no button, though a JSON renderer can still
            // trigger removal through the callback it receives.
            var doneButton = dismissible ? UI.Button().SetIcon(UIcons.Cross, "var(--tss-primary-background-color)", TextSize.Small).Tooltip(T.t("Dismiss")) : null;

            return RenderNotificationShared(notification, doneButton, MarkAsRead, jsonNotification, dismissible, closePanel);
        }

        public static IComponent RenderNotificationForPreview(Schema.NotificationDetails notification)
        {
            var (_, jsonNotification, dismissible, _) = ParseNotification(notification);
            // No-op callbacks keep the preview from calling the API or closing any panel.
            return RenderNotificationShared(notification, null, async () => { }, jsonNotification, dismissible, () => { });
        }

        public static IComponent RenderNotificationForReviewList(Schema.NotificationDetails notification)
        {
            // In the review list this removes the notification with a delete call only, without
            // marking it read first.
            async Task MarkAsRead()
            {

                await API.Notifications.DeleteNotification(notification.UID);

                App.NotificationChecker.CheckImmediately();
            }

            var (_, jsonNotification, dismissible, _) = ParseNotification(notification);

            // Unlike the panel, the delete button is shown whatever the dismissible flag says.
            var doneButton = UI.Button().SetText("").SetIcon(UIcons.Trash, "var(--tss-danger-background-color)", TextSize.Small).Tooltip(T.t("Delete notification"));

            return RenderNotificationShared(notification, doneButton, MarkAsRead, jsonNotification, dismissible, () => { });
        }

        private static IComponent RenderNotificationShared(Schema.NotificationDetails notification, Button? doneButton, Func<Task> markAsRead, Shared.JsonNotification? jsonNotification, bool dismissible, Action closePanel)
        {
            IComponent? content = null;
            string title = notification.Title;
            string icon = "fal fa-bell";
            Action<Card>? onCreated = null;

            // The card exists before its content so that OnClickRemove can capture it, because the
            // JSON renderer needs that callback to build the content.
            var card = UI.Card(UI.Raw());

            // This path fades the card before awaiting the callback, so the card disappears even
            // if the API call fails.
            async Task OnClickRemove()
            {
                card.FadeThenCollapse();
                await markAsRead();
            }

            if (jsonNotification != null)
            {
                var (jsonTitle, jsonContent, customIcon, jsonOnCreated) = JsonNotificationRenderer.ToComponent(jsonNotification, OnClickRemove, closePanel);
                title = jsonTitle;
                content = jsonContent;
                icon = customIcon;
                onCreated = jsonOnCreated;
            }
            else
            {
                content = UI.TextBlock(notification.HtmlContent, true);
            }

            card.SetContent(UI.HStack().WS().Children(
                    UI.Icon(icon).PT(5).PR(12),
                    UI.VStack().WS().Children(
                        UI.HStack().WS().AlignItemsCenter().JustifyContent().Children(
                            UI.TextBlock(title).SemiBold(),
                            doneButton ?? UI.Empty()
                        ),
                        content,
                        UI.TextBlock(notification.Timestamp.Humanize()).PT(8).Tiny().Secondary()
                    )
                ).P(8)
            ).NoAnimation();

            // The button path awaits markAsRead first, so the card stays visible if the call
            // throws.
            if (doneButton != null)
            {
                doneButton.OnClickSpinWhile(async () =>
                {
                    await markAsRead();
                    card.FadeThenCollapse();
                });
            }

            // Runs after SetContent, so a JSON hook receives the card with its final content.
            onCreated?.Invoke(card);

            return card;
        }
    }
}
