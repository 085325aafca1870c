/*
 * Key compared by a GUID drawn for each instance, so each notification equals only itself. The
 * protected internal constructor leaves creation to this assembly and to subclasses, as
 * NotificationManager.Key does.
 */
using System;

namespace Obdemex.Core
{
    public class Notification
    {
        private readonly string uuid = Guid.NewGuid().ToString();
        protected internal Notification()
        {
        }

        public override bool Equals(System.Object obj)
        {
            Notification otherNotification = obj as Notification;
            if (otherNotification == null)
            {
                return false;
            }

            return uuid.Equals(otherNotification.uuid);
        }

        public override int GetHashCode()
        {
            return uuid.GetHashCode();
        }
    }
}
