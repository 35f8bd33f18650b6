using System;
using System.Net.NetworkInformation;
using System.Collections.Generic;

namespace Obnenex.SA.ArcsDriver.Common
{
    /// <summary>
    /// Request status of an ARCS enabled device on the network and
    /// implements the event AsyncRequestStatusCompleted
    /// </summary>
    public class ArcsStatus : IArcsStatus
    {
        #region Variables
        /// <summary>
        /// The actual event bubbling from the inner PingCompletedEventHandler.
        /// This class re-raise it for itself.
        /// </summary>
        EventHandler<RequestStatusAsyncCompletedEventArgs> m_AsyncRequestStatusCompleted;
        #endregion Variables

        #region Methods

        /// <summary>
        /// Send an ICMP request (ping) to the device IP address and returns the ConvertStatus of the answer.
        /// </summary>
        /// <param name="device">The hardware device which state is about to query.</param>
        /// <returns>The Convert status of the ICMP request.</returns>
        public ArcsDeviceStatus RequestStatus(ArcsDeviceBE device)
        {
            // Ping is disposable, so using releases it once the blocking Send returns. Exceptions
            // thrown by Send are not caught here and reach the caller rather than becoming
            // OFFLINE.
            using (Ping ping = new Ping())
            {
                return ConvertStatus(ping.Send(device.IPAddress));
            }
        }

        #region Asynchronous
        /// <summary>
        /// Sends an ICMP request to device.IPAddress without blocking and return status to AsyncRequestStatusCompleted delegate .
        /// ( built upon the PingAsync )
        /// </summary>
        /// <param name="device">The device which to ping.</param>
        /// <param name="taskID">A user id used to encapsulate the async ping call. This id allows to differenciate the result and call the delegate </param>
        public void AsyncRequestStatus(ArcsDeviceBE device, Object taskID)
        {
            // OnPingCompleted runs on another thread, so every read and write of m_asyncPings
            // happens under this lock.
            lock (m_asyncPings)
            {
                // A second request whose task ID is still pending is ignored: no new ping and no
                // extra event. A null taskID throws ArgumentNullException from the dictionary
                // lookup.
                if (GetAsyncPingFromMap(taskID) == null)
                {
                    Ping asyncPing = new Ping();
                    asyncPing.PingCompleted += new PingCompletedEventHandler(OnPingCompleted);
                    // The ping is registered before SendAsync. The completion handler looks it up
                    // by task ID and waits on this lock until this method leaves it.
                    m_asyncPings.Add(taskID, asyncPing);
                    try
                    {
                        asyncPing.SendAsync(device.IPAddress, taskID);
                    }
                    catch
                    {
                        // A request that could not be sent frees its task ID again.
                        m_asyncPings.Remove(taskID);
                        asyncPing.Dispose();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the pending request identified by taskId
        /// </summary>
        /// <param name="taskId">The user id of the pending ping.</param>
        public void CancelAsync(Object taskId)
        {
            lock (m_asyncPings)
            {
                Ping asyncPing = GetAsyncPingFromMap(taskId);
                if (asyncPing != null)
                {
                    // With the handler detached, no AsyncRequestStatusCompleted event is raised
                    // for a cancelled task ID. Removing a freshly created delegate works because
                    // delegates compare equal on target and method.
                    asyncPing.PingCompleted -= new PingCompletedEventHandler(OnPingCompleted);
                    m_asyncPings.Remove(taskId);
                    asyncPing.Dispose();
                }
            }
        }
        #endregion Asynchronous

        #endregion Methods

        #region Events

        /// <summary>
        /// Ocured when IArcsStatus has a result from an asynchronous call
        /// </summary>
        public event EventHandler<RequestStatusAsyncCompletedEventArgs> AsyncRequestStatusCompleted
        {
            add
            {
                m_AsyncRequestStatusCompleted += value;
            }
            remove
            {
                m_AsyncRequestStatusCompleted -= value;
            }
        }
        #endregion Events

        #region Event handlers

        /// <summary>
        /// Event hanlder of PingCompleted doing the convertion from PingCompletedEventArgs to RequestStatusAsyncCompletedEventArgs
        /// </summary>
        /// <param name="e">The PingCompletedEventArgs</param>
        void OnPingCompleted(object sender, PingCompletedEventArgs e)
        {
            // Cleanup runs first and under the lock, so the task ID is already free when
            // subscribers are called.
            lock (m_asyncPings)
            {
                Ping asyncPing = GetAsyncPingFromMap(e.UserState);
                if (asyncPing != null)
                {
                    asyncPing.PingCompleted -= new PingCompletedEventHandler(OnPingCompleted);
                    m_asyncPings.Remove(e.UserState);
                    asyncPing.Dispose();
                }
            }
            // Subscribers run outside the lock, so a handler can start a new request with the same
            // task ID without blocking.
            if (m_AsyncRequestStatusCompleted != null)
            {
                m_AsyncRequestStatusCompleted(this, new RequestStatusAsyncCompletedEventArgs(ConvertStatus(e.Reply), e.Error, e.Cancelled, e.UserState));
            }

        }
        #endregion Event handlers

        #region Helpers

        /// <summary>
        /// Convert the status returned by the device to a more explicit value
        /// </summary>
        /// <param name="pingReply">The ping result set</param>
        /// <returns>A value of ArcsDeviceStatus type</returns>
        private ArcsDeviceStatus ConvertStatus(PingReply pingReply)
        {
            // A null reply, which the async path can deliver when the ping failed or was
            // cancelled, maps to UNDEFINED rather than OFFLINE.
            if (pingReply == null)
            {
                return ArcsDeviceStatus.UNDEFINED;
            }
            // Any non-success reply status, such as a timeout, counts as OFFLINE.
            if (pingReply.Status != System.Net.NetworkInformation.IPStatus.Success)
            {
                return ArcsDeviceStatus.OFFLINE;
            }
            return ArcsDeviceStatus.ONLINE;
        }

        /// <summary>
        /// Maps each caller task ID to its pending Ping. Keys compare by the key type's Equals. The
        /// dictionary is also the lock object.
        /// </summary>
        Dictionary<object, Ping> m_asyncPings = new Dictionary<object, Ping>();

        /// <summary>
        /// Returns null when taskId has no pending ping. Only called with the lock held.
        /// </summary>
        Ping GetAsyncPingFromMap(object taskId)
        {
            Ping mappedPing = null;
            if (m_asyncPings.TryGetValue(taskId, out mappedPing))
                return mappedPing;
            return null;
        }
        #endregion Helpers
    }
}
