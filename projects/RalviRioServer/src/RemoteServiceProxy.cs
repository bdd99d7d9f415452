/*
 * Implements IInstanceHost on the calling side by turning each call into a named request.
 * Arguments are written in a fixed order into an in-memory stream, which is handed with a method
 * name to the DispatchHandler given at construction; the returned response stream is then read
 * back. Each method first reads a boolean error flag: true means a serialized ServerException
 * follows and is thrown, false means the return value and any ref or out values follow.
 * Reference-type values are framed by a presence boolean. The field order must match
 * ServiceDispatcher2.
 */
using System;
using RalviRio.Core;
using RalviRio.Common.Interfaces;
using System.IO;

internal sealed class RemoteServiceProxy : IInstanceHost
{
    /// <summary>
    /// Transport callback. It receives the method name and the filled request stream and returns a
    /// response stream, which each proxy method disposes after reading it.
    /// </summary>
    public delegate Stream DispatchHandler(string method, Stream requestStream);

    /// <summary>
    /// Set only in the constructor. Every IInstanceHost call goes through it, so it is the one
    /// place where requests leave this object.
    /// </summary>
    private DispatchHandler _dispatch;

    public RemoteServiceProxy(DispatchHandler dispatch)
    {
        // Null is rejected here, so later calls always have a delegate to invoke.
        if (dispatch == null)
        {
            throw new ArgumentNullException("dispatch");
        }
        _dispatch = dispatch;
    }

    #region IInstanceHost

    /// <summary>
    /// Pings the RalviRio service to ensure it is running and accepting commands.
    /// </summary>
    void IInstanceHost.Ping()
    {
        // The using block encloses the dispatch call, so the request stream lives until the
        // response has been read. Ping writes no arguments, so its request is empty.
        using (MSMemoryStream requestStream__= new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            
            // Dispatch receives the stream as written. The inner using disposes the returned
            // response stream once parsing ends, including when an exception is thrown below.
            using (Stream responseStream__ = this._dispatch("Ping", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                // The first response value is the error flag. When it is true, the serialized
                // server exception is rebuilt and thrown, and nothing else is read.
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

            }
        }
    }


    void IInstanceHost.Create(string baseDirectory, string adminPassword)
    {
        using (MSMemoryStream requestStream__= new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // The two strings go in this order, baseDirectory then adminPassword, which is the
            // order the dispatcher's Create case reads them.
            SerializationHelper.WriteString(writer__, baseDirectory);
            SerializationHelper.WriteString(writer__, adminPassword);
            using (Stream responseStream__ = this._dispatch("Create", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

            }
        }
    }


    void IInstanceHost.SetInstanceEnvironmentInfo(InstanceEnvironmentInfo instanceEnvironmentInfo)
    {
        using (MSMemoryStream requestStream__= new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // A presence boolean precedes the object so the receiver can tell null apart. For null
            // only false is written and Serialize is not called.
            if (instanceEnvironmentInfo != null)
            {
                writer__.Write(true);
                instanceEnvironmentInfo.Serialize((BinaryWriter)writer__);
            }
            else
            {
                writer__.Write(false);
            }

            using (Stream responseStream__ = this._dispatch("SetInstanceEnvironmentInfo", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                // Void methods read only the error flag; nothing after a false flag is read before
                // the response stream is disposed.
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

            }
        }
    }


    void IInstanceHost.Start(string baseDirectory, bool vssWriterEnabled, bool vssWriterExcludeIndexes, bool safeMode)
    {
        using (MSMemoryStream requestStream__= new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // Wire order is the string, then the three booleans vssWriterEnabled,
            // vssWriterExcludeIndexes and safeMode. Swapping two of the booleans would still
            // parse, but would silently exchange their meanings on the receiving side.
            SerializationHelper.WriteString(writer__, baseDirectory);
            writer__.Write(vssWriterEnabled);
            writer__.Write(vssWriterExcludeIndexes);
            writer__.Write(safeMode);

            using (Stream responseStream__ = this._dispatch("Start", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

            }
        }
    }


    /// <summary>
    /// Stop and Thaw, like Ping, send an empty request and expect only the error flag back.
    /// </summary>
    void IInstanceHost.Stop()
    {
        using (MSMemoryStream requestStream__= new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            
            using (Stream responseStream__ = this._dispatch("Stop", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

            }
        }
    }


    void IInstanceHost.Freeze(bool isLongRunning)
    {
        using (MSMemoryStream requestStream__= new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // A single boolean payload, read back by the dispatcher's Freeze case.
            writer__.Write(isLongRunning);
            using (Stream responseStream__ = this._dispatch("Freeze", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

            }
        }
    }


    void IInstanceHost.Thaw()
    {
        using (MSMemoryStream requestStream__= new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            
            using (Stream responseStream__ = this._dispatch("Thaw", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

            }
        }
    }


    /// <summary>
    /// Request layout: the presence flag and remoteInfo, six strings, the authenticatedCloud
    /// boolean, then trustedDeviceToken. Response layout after the error flag: the session presence
    /// flag and value, userName, mfaCodeRequired, then mfaSecret.
    /// </summary>
    MSBinaryString? IInstanceHost.Login(
        RemoteClientInfo remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, bool authenticatedCloud, string trustedDeviceToken,
        out bool mfaCodeRequired, out string mfaSecret)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // remoteInfo is optional on the wire. A lone false stands for null; otherwise true is
            // followed by its serialized form.
            if (remoteInfo != null)
            {
                writer__.Write(true);
                remoteInfo.Serialize((BinaryWriter)writer__);
            }
            else
            {
                writer__.Write(false);
            }
            // userName is sent as input and later replaced by the value the server returns. This
            // is how the ref parameter crosses the boundary.
            SerializationHelper.WriteString(writer__, userName);
            SerializationHelper.WriteString(writer__, password);
            SerializationHelper.WriteString(writer__, clientCulture);
            SerializationHelper.WriteString(writer__, clientUICulture);
            SerializationHelper.WriteString(writer__, userAgent);
            SerializationHelper.WriteString(writer__, machineName);
            writer__.Write(authenticatedCloud);
            SerializationHelper.WriteString(writer__, trustedDeviceToken);
            using (Stream responseStream__ = this._dispatch("Login", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                // The session result is nullable. A false flag yields null; a true flag is
                // followed by the binary string, which is read with a 4096 argument.
                MSBinaryString? R1;
                if (reader0__.ReadBoolean())
                {
                    R1 = BinaryStringReader.MSReadBinaryString(reader0__, 4096);
                }
                else
                {
                    R1 = null;
                }
                // The remaining values arrive in the order the dispatcher writes them after the
                // result. The out parameters are assigned only when no error was reported, because
                // the throw above leaves the method first.
                userName = SerializationHelper.ReadString(reader0__);
                mfaCodeRequired = reader0__.ReadBoolean();
                mfaSecret = SerializationHelper.ReadString(reader0__);
                return R1;
            }
        }
    }


    /// <summary>
    /// Uses the same optional remoteInfo framing as Login, followed by the session id, the code
    /// string and the token request flag.
    /// </summary>
    bool IInstanceHost.UnlockSessionWithMfaCode(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string mfaCode, bool requestTrustedDeviceToken, out string trustedDeviceToken)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            if (remoteInfo != null)
            {
                writer__.Write(true);
                remoteInfo.Serialize((BinaryWriter)writer__);
            }
            else
            {
                writer__.Write(false);
            }
            // MSBinaryString is a value type (Login's result uses Nullable with .Value), so it is
            // written directly with no presence flag.
            BinaryStringWriter.MSWriteBinaryString(writer__, sessionID);
            SerializationHelper.WriteString(writer__, mfaCode);
            writer__.Write(requestTrustedDeviceToken);
            using (Stream responseStream__ = this._dispatch("UnlockSessionWithMfaCode", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                // The boolean result comes first, then the trusted device token string, matching
                // the dispatcher's write order.
                bool R1 = reader0__.ReadBoolean();
                trustedDeviceToken = SerializationHelper.ReadString(reader0__);
                return R1;
            }

        }
    }


    /// <summary>
    /// Carries a nested call. The inner method name and its own payload stream are wrapped inside
    /// this outer Invoke request, and the response payload comes back as another MSMemoryStream.
    /// </summary>
    MSMemoryStream IInstanceHost.Invoke(RemoteClientInfo remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            if (remoteInfo != null)
            {
                writer__.Write(true);
                remoteInfo.Serialize((BinaryWriter)writer__);
            }
            else
            {
                writer__.Write(false);
            }
            // The session id and inner method name precede the optional payload, mirroring the
            // read order in the dispatcher's Invoke case.
            BinaryStringWriter.MSWriteBinaryString(writer__, sessionID);
            SerializationHelper.WriteString(writer__, method_);
            // The caller's payload stream is serialized into the request but not disposed here, so
            // the caller keeps it.
            if (requestStream_ != null)
            {
                writer__.Write(true);
                requestStream_.Serialize((BinaryWriter)writer__);
            }
            else
            {
                writer__.Write(false);
            }
            using (Stream responseStream__ = this._dispatch("Invoke", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                MSMemoryStream R1;
                // A null response payload is encoded as a false flag. Otherwise a new
                // MSMemoryStream is deserialized and returned undisposed, so it outlives the
                // response stream.
                if (reader0__.ReadBoolean())
                {
                    R1 = MSMemoryStream.Deserialize(reader0__);
                }
                else
                {
                    R1 = null;
                }
                return R1;
            }
        }
    }

    #endregion

    #region Private interface

    /// <summary>
    /// A parameterless query: an empty request, and a nullable ServiceStatus result framed by a
    /// presence flag.
    /// </summary>
    ServiceStatus IInstanceHost.GetServiceStatus()
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);

            using (Stream responseStream__ = this._dispatch("GetServiceStatus", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                ServiceStatus R1;
                if (reader0__.ReadBoolean())
                {
                    R1 = ServiceStatus.Deserialize(reader0__);
                }
                else
                {
                    R1 = null;
                }

                return R1;
            }
        }
    }

    AuthenticationSession2 IInstanceHost.AuthenticationSessionCreate(
        RemoteClientInfo remoteInfo, AuthenticationSessionRequest request)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // Two optional objects are written in sequence, each with its own presence flag. A
            // null remoteInfo followed by a present request yields false, then true, then the
            // request bytes.
            if (remoteInfo != null)
            {
                writer__.Write(true);
                remoteInfo.Serialize((BinaryWriter)writer__);
            }
            else
            {
                writer__.Write(false);
            }
            if (request != null)
            {
                writer__.Write(true);
                request.Serialize((BinaryWriter)writer__);
            }
            else
            {
                writer__.Write(false);
            }
            using (Stream responseStream__ = this._dispatch("AuthenticationSessionCreate", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                AuthenticationSession2 R1;
                if (reader0__.ReadBoolean())
                {
                    R1 = AuthenticationSession2.Deserialize(reader0__);
                }
                else
                {
                    R1 = null;
                }

                return R1;
            }
        }
    }

    OpenIdAuthenticationResult IInstanceHost.AuthenticationSessionAuthenticateOpenID(
        MSBinaryString sessionId, string idToken, string authorizationCode)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // The session id goes first, then idToken and authorizationCode. The FromCode and
            // Failed variants below follow the same id-then-strings layout with different strings.
            BinaryStringWriter.MSWriteBinaryString(writer__, sessionId);
            SerializationHelper.WriteString(writer__, idToken);
            SerializationHelper.WriteString(writer__, authorizationCode);

            using (Stream responseStream__ = this._dispatch("AuthenticationSessionAuthenticateOpenID", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                OpenIdAuthenticationResult R1;
                // A false presence flag after a successful call yields a null result rather than
                // an exception.
                if (reader0__.ReadBoolean())
                {
                    R1 = OpenIdAuthenticationResult.Deserialize(reader0__);
                }
                else
                {
                    R1 = null;
                }

                return R1;
            }
        }
    }

    OpenIdAuthenticationResult IInstanceHost.AuthenticationSessionAuthenticateOpenIDFromCode(
        MSBinaryString sessionId, string code)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            BinaryStringWriter.MSWriteBinaryString(writer__, sessionId);
            SerializationHelper.WriteString(writer__, code);

            using (Stream responseStream__ = this._dispatch("AuthenticationSessionAuthenticateOpenIDFromCode", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                OpenIdAuthenticationResult R1;
                if (reader0__.ReadBoolean())
                {
                    R1 = OpenIdAuthenticationResult.Deserialize(reader0__);
                }
                else
                {
                    R1 = null;
                }

                return R1;
            }
        }
    }

    OpenIdAuthenticationResult IInstanceHost.AuthenticationSessionOpenIDFailed(
        MSBinaryString sessionId, string error, string errorDescription)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            BinaryStringWriter.MSWriteBinaryString(writer__, sessionId);
            SerializationHelper.WriteString(writer__, error);
            SerializationHelper.WriteString(writer__, errorDescription);

            using (Stream responseStream__ = this._dispatch("AuthenticationSessionOpenIDFailed", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                OpenIdAuthenticationResult R1;
                if (reader0__.ReadBoolean())
                {
                    R1 = OpenIdAuthenticationResult.Deserialize(reader0__);
                }
                else
                {
                    R1 = null;
                }

                return R1;
            }
        }
    }

    AuthenticationSessionState3 IInstanceHost.AuthenticationSessionState(MSBinaryString sessionId, bool keepSession)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            BinaryStringWriter.MSWriteBinaryString(writer__, sessionId);
            // keepSession is appended after the session id and passed through unchanged.
            writer__.Write(keepSession);
            using (Stream responseStream__ = this._dispatch("AuthenticationSessionState", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }
                AuthenticationSessionState3 R1;
                if (reader0__.ReadBoolean())
                {
                    R1 = AuthenticationSessionState3.Deserialize(reader0__);
                }
                else
                {
                    R1 = null;
                }

                return R1;
            }
        }
    }

    string IInstanceHost.AuthenticationSessionGetProviderRedirect(OpenIdState openIDState)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // openIDState is the only argument and uses the presence-flag framing.
            if (openIDState != null)
            {
                writer__.Write(true);
                openIDState.Serialize((BinaryWriter)writer__);
            }
            else
            {
                writer__.Write(false);
            }

            using (Stream responseStream__ = this._dispatch("AuthenticationSessionGetProviderRedirect", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

                // The string result is read directly with no separate presence flag, mirroring the
                // dispatcher's single WriteString call.
                return SerializationHelper.ReadString(reader0__);
            }
        }
    }

    AuthenticationType2 IInstanceHost.UserGetAuthenticationType(string username)
    {
        using (MSMemoryStream requestStream__ = new MSMemoryStream())
        {
            BinaryWriter writer__ = new BinaryWriter(requestStream__);
            // The single string argument is written with no presence flag, just as the other
            // strings are.
            SerializationHelper.WriteString(writer__, username);
            using (Stream responseStream__ = this._dispatch("UserGetAuthenticationType", requestStream__))
            {
                BinaryReader reader0__ = new BinaryReader(responseStream__);
                if (reader0__.ReadBoolean())
                {
                    throw ServerException.Deserialize(reader0__);
                }

                // The enum travels as a 32-bit integer and is cast back without a range check, so
                // a value the client does not define still becomes an AuthenticationType2.
                return (AuthenticationType2)reader0__.ReadInt32();
            }
        }
    }

    #endregion
}
