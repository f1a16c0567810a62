/*
 * Logs into a remote session service, holds the session id it returns and keeps that session
 * alive. The constructor packs the credentials, the server address, the version and an embedded
 * certificate into a login request. Initialize creates the client, logs in, stores the session id
 * and starts a repeating two-minute timer. Each tick sends a tickle: a failed tickle raises
 * SessionDisconnected with the server's result and error text, and a successful one is only
 * logged. Every request takes a command id from one counter that is incremented atomically,
 * because ticks run on pool threads. Dispose stops the timer and logs out, logging any error
 * instead of throwing.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using AgentCommon;
using System.Threading;
using System.Timers;


namespace MiVBCommon.ConfigData.MiXML
{
    /// <summary>
    /// ISessionService - Session Service methods
    /// </summary>
    public class SessionService : ISessionService, IDisposable
    {
        /// <summary>
        /// PEM text parsed by LoadCertificate; its contents are sent with the login request.
        /// </summary>
        private const string certificate = @"
-----BEGIN CERTIFICATE-----
MIIEPzCCA6igAwIBAgIBFjANBgkqhkiG9w0BAQQFADCBrDELMAkGA1UEBhMCQ0Ex
EDAOBgNVBAgTB09udGFyaW8xDzANBgNVBAcTBk90dGF3YTEjMCEGA1UEChMaTWl0
ZWwgTmV0d29ya3MgQ29ycG9yYXRpb24xDTALBgNVBAsTBEFQSXMxHzAdBgNVBAMT
Fk1pdGVsIE5ldHdvcmtzIEFQSXMgQ0ExJTAjBgkqhkiG9w0BCQEWFm1pc25fc3Vw
cG9ydEBtaXRlbC5jb20wHhcNMDQwNDI4MTc0MzEzWhcNMjkwNDIyMTc0MzEzWjCB
4TELMAkGA1UEBhMCQ0ExEDAOBgNVBAgTB09udGFyaW8xDzANBgNVBAcTBk90dGF3
YTEjMCEGA1UEChMaTWl0ZWwgTmV0d29ya3MgQ29ycG9yYXRpb24xCzAJBgNVBAoT
AjkwMRAwDgYDVQQDEwcxLjAuMC4wMRgwFgYDVQQDEw9NaVhNTCBUZXN0IFRvb2wx
CzAJBgNVBAMTAjkwMR0wGwYDVQQDFBRTWDJLX0FDRDJfQUdFTlRfSUQgUjElMCMG
CSqGSIb3DQEJARYWbWlzbl9zdXBwb3J0QG1pdGVsLmNvbTCBnzANBgkqhkiG9w0B
AQEFAAOBjQAwgYkCgYEAnzRg9NxjFFT6SKuNeAr48qWsSJWvL8vJcCPWx3YcUsyZ
sasmzBwRmpFOyzwNhdWF30Q2XSPIR7GWlCZp3nsgTBPTk12q0s0m0isEJ+dBqm4j
a/boeMue3VKxMe5TmzSZeXh8tYVFvjXhuLN8vXkE8SICGm5NzqwaGIMZosNFCPkC
AwEAAaOCATgwggE0MAkGA1UdEwQCMAAwLAYJYIZIAYb4QgENBB8WHU9wZW5TU0wg
R2VuZXJhdGVkIENlcnRpZmljYXRlMB0GA1UdDgQWBBQOPGTGDoORgQ1T5CE0sI34
PgV1tTCB2QYDVR0jBIHRMIHOgBRthc0Dcz8DSVUASEbmrbulhssICKGBsqSBrzCB
rDELMAkGA1UEBhMCQ0ExEDAOBgNVBAgTB09udGFyaW8xDzANBgNVBAcTBk90dGF3
YTEjMCEGA1UEChMaTWl0ZWwgTmV0d29ya3MgQ29ycG9yYXRpb24xDTALBgNVBAsT
BEFQSXMxHzAdBgNVBAMTFk1pdGVsIE5ldHdvcmtzIEFQSXMgQ0ExJTAjBgkqhkiG
9w0BCQEWFm1pc25fc3VwcG9ydEBtaXRlbC5jb22CAQAwDQYJKoZIhvcNAQEEBQAD
gYEAKBNil4UvLu9d5qYxwmYuzc1anaC+gqewQnBsN2RXMxWNMjBiu3kYHjMmVlM+
PGVm26XW+//mBQu3od8vDy3sVU95KyeJD+YeuPJ5kNaQNvj2csHtrTIYZjmwcx4x
lcZGruDmZccm9IhoHenyZcC4HYe8LK0y+cbIHwVqv62TXAA=
-----END CERTIFICATE-----";
        /// <summary>
        /// Loads the embedded certificate.
        /// </summary>
        /// <returns>Base64 encoded certificate.</returns>
        public static string LoadCertificate()
        {
            // X509Certificate2 accepts the PEM bytes; RawData is the DER form, so the Base64
            // result has no header or footer lines. A new certificate object is parsed on each
            // call.
            var cert = new X509Certificate2(Encoding.UTF8.GetBytes(certificate));
            return Convert.ToBase64String(cert.RawData);
        }

        private readonly LoginRequest loginRequest;
        private readonly string mixmlServiceUrl;
        private readonly ILog logger;
        private ss client;
        public string ServiceUrl
        {
            get
            {
                return mixmlServiceUrl;
            }
        }
        private int sessionId;
        public int SessionId
        {
            get
            {
                return sessionId;
            }
        }
        /// <summary>
        /// 2 minutes is 120000 ms between tickles.
        /// </summary>
        private readonly double pollingInterval = TimeSpan.FromMinutes(2).TotalMilliseconds;
        private System.Timers.Timer keepaliveTimer;
        /// <summary>
        /// Starts at 0, so the first id handed out is 1.
        /// </summary>
        private int commandId;

        public event EventHandler<SessionDisconnectedEventArgs> SessionDisconnected;

        public SessionService(string mixmlUsername, string mixmlPassword, string mivbServerAddress, string version, string serviceAddress, ILog logger)
        {
            this.logger = logger;
            // CommandId() is taken once here, so every login by this instance, including repeat
            // Initialize calls, sends command id 1.
            loginRequest = new LoginRequest
            {
                CommandId = CommandId(),
                MivbServerAddress = mivbServerAddress,
                MixmlUsername = mixmlUsername,
                MixmlPassword = mixmlPassword,
                Version = version,
                Certificate = LoadCertificate()
            };
            mixmlServiceUrl = serviceAddress;
        }
        public void Initialize()
        {
            // The client is created here, not in the constructor, so disposing before Initialize
            // skips the logout through the null check. A second call replaces the client and the
            // keep-alive timer of the first.
            keepaliveTimer?.Dispose();
            client?.Dispose();
            client = new ss { Url = mixmlServiceUrl };
            string serverCertificate;
            var response = client.Login(loginRequest.CommandId,
                                        loginRequest.MivbServerAddress,
                                        loginRequest.MixmlUsername,
                                        loginRequest.MixmlPassword,
                                        loginRequest.Version,
                                        loginRequest.Certificate,
                                        out serverCertificate);
            // On failure the exception leaves sessionId and the timer untouched, so a failed
            // second Initialize keeps the old session id with no timer running.
            if (response.result != Result1.MissRCSuccess)
            {
                throw new InvalidOperationException($"Error logging into {loginRequest.MivbServerAddress}: {response.result} | {response.errorString}");
            }
            logger?.Debug("MiXML Session Service successfully connected. SessionID=" + response.sessionId);
            sessionId = response.sessionId;
            // Created only after sessionId is stored, so the first tickle uses the new session.
            keepaliveTimer = new System.Timers.Timer(pollingInterval);
            StartSessionKeepaliveTimer();
        }
        public string GetVersions()
        {
            string versions;
            // Needs Initialize first, since client is null until then.
            var response = client.Versions(sessionId, CommandId(), out versions);
            // Any result other than success becomes the exception message.
            if (response.result == Result1.MissRCSuccess)
            {
                return versions;
            }
            else
            {
                // Only the result code reaches the message; errorString is not included.
                throw new InvalidOperationException(response.result.ToString());
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free managed resources here
                try
                {
                    // might be NULL; stopped first, so a failed logout leaves no tickles running
                    keepaliveTimer?.Dispose();
                    // Client might not be initialized
                    client?.Logout(sessionId, CommandId());
                    logger?.Debug("Disposing MiXML Session Service instance");
                }
                catch (Exception e)
                {
                    // Exceptions are logged and not rethrown, so Dispose does not throw.
                    logger?.ErrorFormat("Exception disposing MiXML Session Service instance: {0}", e.ToString());
                }
            }
        }
        /// <summary>
        /// AutoReset makes the timer repeat; setting Enabled already starts it and Start does the
        /// same. The handler is attached before the first tick, which is two minutes away.
        /// </summary>
        private void StartSessionKeepaliveTimer()
        {
            keepaliveTimer.AutoReset = true;
            keepaliveTimer.Enabled = true;
            keepaliveTimer.Elapsed += OnTimerElapsed;
            keepaliveTimer.Start();
        }

        private void OnTimerElapsed(object source, ElapsedEventArgs e)
        {
            // Runs on a pool thread; an exception thrown by Tickle does not become a
            // SessionDisconnected event.
            var response = client.Tickle(sessionId, CommandId());
            if (response.result != Result1.MissRCSuccess)
            {
                // The timer keeps running after a failed tickle, so the event can fire again every
                // two minutes until Dispose.
                RaiseSessionDisconnected(response);
            }
            else
            {
                logger?.Debug("'Tickle' responded with OK status");
            }
        }
        private void RaiseSessionDisconnected(CmdResponse1 tickleResponse)
        {
            // The event field is read once, so a handler removed concurrently cannot cause a null
            // call; handlers run on the timer's thread.
            SessionDisconnected?.Invoke(this, new SessionDisconnectedEventArgs(tickleResponse));
        }


        private int CommandId()
        {
            // Atomic increment, since timer ticks and caller threads can request ids at the same
            // time.
            return Interlocked.Increment(ref commandId);
        }
        ~SessionService()
        {
            // Dispose(false) does nothing, so no logout happens during finalization.
            Dispose(false);
        }

        /// <summary>
        /// Holds the login values so each Initialize can resend them unchanged.
        /// </summary>
        private sealed class LoginRequest
        {
            public int CommandId { get; set; }
            public string MivbServerAddress { get; set; }
            public string MixmlUsername { get; set; }
            public string MixmlPassword { get; set; }
            public string Version { get; set; }
            public string Certificate { get; set; }
        }
    }

    /// <summary>
    /// Data passed with SessionDisconnected event
    /// </summary>
    public class SessionDisconnectedEventArgs : EventArgs
    {
        /// <summary>
        /// Copies the result code and error text so handlers do not keep the response object.
        /// </summary>
        public SessionDisconnectedEventArgs(CmdResponse1 tickleResponse)
        {
            ErrorString = tickleResponse.errorString;
            ResultCode = tickleResponse.result;
        }
        /// <summary>
        /// Error string describing reason for disconnect, if available
        /// </summary>
        public string ErrorString
        {
            get;
            set;
        }
        /// <summary>
        /// Result code provided by the server for reason for disconnect
        /// </summary>
        public Result1 ResultCode
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Exception thrown if SessionService becomes disconnected from MiVB
    /// </summary>
    [Serializable]
    public class SessionDisconnectedException : Exception, System.Runtime.Serialization.ISerializable
    {
        /// <summary>
        /// Example: message "timeout" with a result code R gives "Session disconnected due to
        /// timeout (R)".
        /// </summary>
        public SessionDisconnectedException(string message, Result1 resultCode)
            : base($"Session disconnected due to {message} ({resultCode})")
        { }

        /// <summary>
        /// Serialization constructor used when the exception is deserialized, matching the
        /// Serializable attribute.
        /// </summary>
        public SessionDisconnectedException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        { }
    }
}
