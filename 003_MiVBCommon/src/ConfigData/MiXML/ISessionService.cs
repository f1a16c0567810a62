/*
 * Disposable session holder that exposes a SessionId, a version query, and a SessionDisconnected
 * event raised when the session is lost.
 */
using System;

namespace MiVBCommon.ConfigData.MiXML
{
    public interface ISessionService : IDisposable
    {
        int SessionId { get; }

        void Initialize();
        string GetVersions();

        event EventHandler<SessionDisconnectedEventArgs> SessionDisconnected;
    }
}
