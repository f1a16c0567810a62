/*
 * Disposable access to configuration views: it takes a session id, and returns a view's rows as a
 * JArray and its ViewDesc metadata.
 */
using System;
using Newtonsoft.Json.Linq;

namespace MiVBCommon.ConfigData.MiXML
{
    public interface IManagementAccess : IDisposable
    {
        void Initialize(int sessionId);
        JArray Get(string viewId);
        ViewDesc GetMetadata(string viewId);
    }
}
