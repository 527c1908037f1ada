using System;
using Microsoft.VisualBasic;

namespace AlveZa.Components.Communications
{
    /// <summary>
    /// List of pending requests; the shadowed members lock on a private object, but calls made
    /// through a List&lt;Request&gt; reference bypass them and take no lock.
    /// </summary>
    [Serializable]
    public class RequestCollection : System.Collections.Generic.List<Request>
    {
        private object objSyncLock;
        public delegate void RequestAddedEventHandler(object sender, Request myRequest);
        public event RequestAddedEventHandler RequestAdded;

        public RequestCollection()
        {
            this.objSyncLock = new object();
        }

        public new void Add(Request value)
        {
            lock (this.objSyncLock)
            {
                base.Add(value);
            }
            if (value.Client != null)
            {
                // Client linking and the event run outside the lock, so another thread may see the
                // request in this list before it is linked to its client.
                value.Client.requests.Add(value);
                value.Client.lastRequestTime = DateAndTime.Now;
            }
            // Copy the delegate first so an unsubscribe between the null check and the call cannot
            // cause a null invocation.
            RequestAddedEventHandler requestAddedEvent = this.RequestAdded;
            if (requestAddedEvent != null)
                requestAddedEvent(this, value);
        }

        new public Request this[int index]
        {
            get
            {
                Request result;
                // Out of range reads return null instead of throwing; out of range writes are
                // silently ignored. The range check runs under the lock with the read.
                lock (this.objSyncLock)
                {
                    if (index < 0 || index >= this.Count)
                    {
                        result = null;
                    }
                    else
                    {
                        result = base[index];
                    }
                }
                return result;
            }
            set
            {
                if (index < 0 || index >= this.Count)
                {
                    return;
                }
                lock (this.objSyncLock)
                {
                    base[index] = value;
                }
            }
        }

        public Request ByGUID(string guid)
        {
            Request result = null;
            // Scans from the newest entry, so with duplicate GUIDs the most recently added
            // match wins; returns null when none match. The whole scan holds the lock, so no
            // removal moves the entries under it.
            lock (this.objSyncLock)
            for (int i = this.Count - 1; i >= 0; i--)
            {
                // Ordinal, case-sensitive comparison of the GUID text.
                if (this[i].GUID.ToString() == guid)
                {
                    result = this[i];
                    break;
                }
            }
            return result;
        }

        public new virtual void Remove(Request value)
        {
            lock (this.objSyncLock)
            {
                base.Remove(value);
            }
            if (value.Client != null)
            {
                value.Client.requests.Remove(value);
            }
        }
    }
}
