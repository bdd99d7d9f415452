/*
 * Carries IServiceControl calls across a stream boundary, and lets context-taking implementations
 * stand in for the plain service interfaces. ServiceControlProxy turns each interface call into a
 * method name plus a request stream holding its arguments. It hands both to a RequestDispatch
 * delegate, then decodes the returned stream into a result or a thrown exception.
 * ServiceControlDispatcher is the receiving side: it decodes the same arguments in the same order,
 * calls an IServiceControl implementation, and writes the reply. The two adapter classes wrap an
 * IContextualServiceControl<T> or IContextualInstanceManager<T>, supplying one fixed context to
 * every call.
 */
using System;
using System.IO;
using RalviRio.Core;
using RalviRio.Common.Interfaces;

/// <summary>
/// Client-side IServiceControl whose methods all follow one pattern: write the arguments into a
/// fresh MSMemoryStream, call _dispatch with the method name, then read a leading error flag from
/// the response. A true flag means a serialized exception follows, and this class rethrows it
/// through ServerException.Deserialize. A false flag means the return value and any ref parameters
/// follow. Nullable objects are written as a bool presence flag and, only when that flag is true,
/// the object's own Serialize output.
/// </summary>
internal sealed class ServiceControlProxy : IServiceControl
{
    /// <summary>
    /// The transport for every call; the constructor sets it once and no method replaces it, so all
    /// calls share the same delegate.
    /// </summary>
    private RequestDispatch _dispatch;

    public ServiceControlProxy(RequestDispatch dispatch)
    {
        // Rejecting null here is what lets every method below call _dispatch without its own
        // check.
        if (dispatch == null) throw new ArgumentNullException("dispatch");
        _dispatch = dispatch;
    }

    void IServiceControl.Ping()
    {
        // The request buffer lives only for this call and is disposed when the outer using ends,
        // after the response has been read.
        using (var requestStream = new MSMemoryStream())
        {
            // Ping takes no arguments, so the writer is created but nothing is written; only the
            // method name passed to _dispatch selects the operation.
            var writer = new BinaryWriter(requestStream);
            // This method owns the response stream and disposes it when the block ends, on success
            // and when the error flag causes a throw.
            using (Stream responseStream = _dispatch("Ping", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                // Every reply starts with this flag; Ping has no result, so a false flag ends the
                // call with nothing more to read.
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                return;
            }
        }
    }

    void IServiceControl.Create(string baseDirectory, string adminPassword)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            // Strings go through StringIO in parameter order, and the dispatcher's Create case
            // reads baseDirectory first and adminPassword second; swapping these two lines would
            // swap the values on the receiving side.
            StringIO.WriteString(writer, baseDirectory);
            StringIO.WriteString(writer, adminPassword);
            using (Stream responseStream = _dispatch("Create", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                return;
            }
        }
    }

    void IServiceControl.SetInstanceEnvironmentInfo(EnvironmentInfo instanceEnvironmentInfo)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            // The presence flag lets a null argument cross the wire: the dispatcher reads this
            // bool and calls EnvironmentInfo.Deserialize only when it is true, otherwise it passes
            // null on.
            if (instanceEnvironmentInfo != null)
            {
                writer.Write(true);
                instanceEnvironmentInfo.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
            using (Stream responseStream = _dispatch("SetInstanceEnvironmentInfo", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                return;
            }
        }
    }

    void IServiceControl.Start(string baseDirectory, bool vssWriterEnabled, bool vssWriterExcludeIndexes, bool safeMode)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            // The wire order for Start is baseDirectory, then three single-byte bools in the order
            // vssWriterEnabled, vssWriterExcludeIndexes, safeMode; the dispatcher reads them back
            // by position, not by name.
            StringIO.WriteString(writer, baseDirectory);
            writer.Write(vssWriterEnabled);
            writer.Write(vssWriterExcludeIndexes);
            writer.Write(safeMode);
            using (Stream responseStream = _dispatch("Start", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                return;
            }
        }
    }

    /// <summary>
    /// Stop, like Ping and Thaw, sends an empty request and expects only the error flag back.
    /// </summary>
    void IServiceControl.Stop()
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            using (Stream responseStream = _dispatch("Stop", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                return;
            }
        }
    }

    void IServiceControl.Freeze(bool isLongRunning)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            // Freeze sends one bool; Thaw below sends nothing, so only the method name given to
            // _dispatch tells the two apart.
            writer.Write(isLongRunning);
            using (Stream responseStream = _dispatch("Freeze", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                return;
            }
        }
    }

    void IServiceControl.Thaw()
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            using (Stream responseStream = _dispatch("Thaw", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                return;
            }
        }
    }

    /// <summary>
    /// Returns an optional session value and also updates userName through ref: the request carries
    /// the caller's name, and the reply carries the name the server ended with, placed after the
    /// return value.
    /// </summary>
    MSBinaryString? IServiceControl.Login(ClientIdentity remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, bool authenticatedCloud)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            if (remoteInfo != null)
            {
                writer.Write(true);
                remoteInfo.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
            // The six strings follow the identity block in exactly this order, then
            // authenticatedCloud as a bool; the dispatcher's Login case reads the same sequence.
            StringIO.WriteString(writer, userName);
            StringIO.WriteString(writer, password);
            StringIO.WriteString(writer, clientCulture);
            StringIO.WriteString(writer, clientUICulture);
            StringIO.WriteString(writer, userAgent);
            StringIO.WriteString(writer, machineName);
            writer.Write(authenticatedCloud);
            using (Stream responseStream = _dispatch("Login", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                MSBinaryString? returnValue;
                // The result is a nullable struct, so it has its own presence flag: true is
                // followed by the binary string, false by nothing.
                if (reader.ReadBoolean())
                {
                    // Passes 4096 to the reader, the same argument the dispatcher uses for every
                    // MSBinaryString it reads.
                    returnValue = BinaryStringReader.MSReadBinaryString(reader, 4096);
                }
                else
                {
                    returnValue = null;
                }
                // userName is read last because the dispatcher writes it after the return value.
                // It is only assigned on success; an error flag throws earlier and leaves the
                // caller's userName as it was.
                userName = StringIO.ReadString(reader);
                return returnValue;
            }
        }
    }

    /// <summary>
    /// Forwards an inner call: sessionID and method_ travel as plain values, and requestStream_,
    /// already holding that call's arguments, is serialized whole inside this request.
    /// </summary>
    MSMemoryStream IServiceControl.Invoke(ClientIdentity remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            if (remoteInfo != null)
            {
                writer.Write(true);
                remoteInfo.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
            // sessionID needs no presence flag because MSBinaryString is a value type, as its use
            // with ? and .Value in Login shows.
            BinaryStringWriter.MSWriteBinaryString(writer, sessionID);
            StringIO.WriteString(writer, method_);
            if (requestStream_ != null)
            {
                writer.Write(true);
                // The proxy only serializes requestStream_ and never disposes it, so the caller
                // keeps ownership of the stream it passed in.
                requestStream_.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
            using (Stream responseStream = _dispatch("Invoke", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                MSMemoryStream returnValue;
                if (reader.ReadBoolean())
                {
                    // The deserialized stream is not disposed here; the using blocks cover only
                    // the request and response streams, so the returned stream passes to the
                    // caller.
                    returnValue = MSMemoryStream.Deserialize(reader);
                }
                else
                {
                    returnValue = null;
                }
                return returnValue;
            }
        }
    }

    /// <summary>
    /// A null ServiceStatus from the server arrives as a false presence flag and is returned as
    /// null rather than raised as an error.
    /// </summary>
    ServiceStatus IServiceControl.GetServiceStatus()
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            using (Stream responseStream = _dispatch("GetServiceStatus", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                ServiceStatus returnValue;
                if (reader.ReadBoolean())
                {
                    returnValue = ServiceStatus.Deserialize(reader);
                }
                else
                {
                    returnValue = null;
                }
                return returnValue;
            }
        }
    }

    AuthenticationSession IServiceControl.AuthenticationSessionCreate(ClientIdentity remoteInfo, AuthenticationSessionRequest request)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            // Two optional objects follow, each behind its own presence flag, in the order
            // remoteInfo then request; the dispatcher reads them in the same order.
            if (remoteInfo != null)
            {
                writer.Write(true);
                remoteInfo.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
            if (request != null)
            {
                writer.Write(true);
                request.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
            using (Stream responseStream = _dispatch("AuthenticationSessionCreate", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                AuthenticationSession returnValue;
                if (reader.ReadBoolean())
                {
                    returnValue = AuthenticationSession.Deserialize(reader);
                }
                else
                {
                    returnValue = null;
                }
                return returnValue;
            }
        }
    }

    /// <summary>
    /// All three OpenID methods share one reply shape, an error flag then a presence-flagged
    /// OpenIDAuthenticationResult; only their arguments differ.
    /// </summary>
    OpenIDAuthenticationResult IServiceControl.AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            // sessionId comes first in every session-based call, ahead of the strings that vary
            // per method.
            BinaryStringWriter.MSWriteBinaryString(writer, sessionId);
            StringIO.WriteString(writer, idToken);
            StringIO.WriteString(writer, authorizationCode);
            using (Stream responseStream = _dispatch("AuthenticationSessionAuthenticateOpenID", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                OpenIDAuthenticationResult returnValue;
                if (reader.ReadBoolean())
                {
                    returnValue = OpenIDAuthenticationResult.Deserialize(reader);
                }
                else
                {
                    returnValue = null;
                }
                return returnValue;
            }
        }
    }

    /// <summary>
    /// Same framing as AuthenticationSessionAuthenticateOpenID, but with a single code string in
    /// place of idToken and authorizationCode.
    /// </summary>
    OpenIDAuthenticationResult IServiceControl.AuthenticationSessionAuthenticateOpenIDFromCode(MSBinaryString sessionId, string code)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            BinaryStringWriter.MSWriteBinaryString(writer, sessionId);
            StringIO.WriteString(writer, code);
            using (Stream responseStream = _dispatch("AuthenticationSessionAuthenticateOpenIDFromCode", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                OpenIDAuthenticationResult returnValue;
                if (reader.ReadBoolean())
                {
                    returnValue = OpenIDAuthenticationResult.Deserialize(reader);
                }
                else
                {
                    returnValue = null;
                }
                return returnValue;
            }
        }
    }

    /// <summary>
    /// Sends the error and errorDescription strings after sessionId; even this path returns an
    /// OpenIDAuthenticationResult, which may be null.
    /// </summary>
    OpenIDAuthenticationResult IServiceControl.AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            BinaryStringWriter.MSWriteBinaryString(writer, sessionId);
            StringIO.WriteString(writer, error);
            StringIO.WriteString(writer, errorDescription);
            using (Stream responseStream = _dispatch("AuthenticationSessionOpenIDFailed", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                OpenIDAuthenticationResult returnValue;
                if (reader.ReadBoolean())
                {
                    returnValue = OpenIDAuthenticationResult.Deserialize(reader);
                }
                else
                {
                    returnValue = null;
                }
                return returnValue;
            }
        }
    }

    /// <summary>
    /// Sends only sessionId; the reply is a presence-flagged AuthenticationSessionResult.
    /// </summary>
    AuthenticationSessionResult IServiceControl.AuthenticationSessionState(MSBinaryString sessionId)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            BinaryStringWriter.MSWriteBinaryString(writer, sessionId);
            using (Stream responseStream = _dispatch("AuthenticationSessionState", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                AuthenticationSessionResult returnValue;
                if (reader.ReadBoolean())
                {
                    returnValue = AuthenticationSessionResult.Deserialize(reader);
                }
                else
                {
                    returnValue = null;
                }
                return returnValue;
            }
        }
    }

    string IServiceControl.AuthenticationSessionGetProviderRedirect(OpenIDState openIDState)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            if (openIDState != null)
            {
                writer.Write(true);
                openIDState.Serialize(writer);
            }
            else
            {
                writer.Write(false);
            }
            using (Stream responseStream = _dispatch("AuthenticationSessionGetProviderRedirect", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                // The string follows the error flag with no presence flag; StringIO on both sides
                // decides how a null string is encoded.
                return StringIO.ReadString(reader);
            }
        }
    }

    AuthenticationType IServiceControl.UserGetAuthenticationType(string username)
    {
        using (var requestStream = new MSMemoryStream())
        {
            var writer = new BinaryWriter(requestStream);
            StringIO.WriteString(writer, username);
            using (Stream responseStream = _dispatch("UserGetAuthenticationType", requestStream))
            {
                var reader = new BinaryReader(responseStream);
                if (reader.ReadBoolean()) throw ServerException.Deserialize(reader);
                // The enum travels as its Int32 value: the dispatcher writes (int)returnValue, and
                // this cast reverses it, so both sides must share the same numbering of
                // AuthenticationType.
                return (AuthenticationType)reader.ReadInt32();
            }
        }
    }

    /// <summary>
    /// Transport contract: given a method name and the request stream, return a stream carrying the
    /// reply that ServiceControlDispatcher.Invoke wrote. The proxy reads it from its current
    /// position, so it must start at the error flag, and the proxy disposes it afterwards.
    /// </summary>
    public delegate Stream RequestDispatch(string method, Stream requestStream);
}

/// <summary>
/// Receiving counterpart to ServiceControlProxy: one case per method name, each decoding the
/// arguments in the proxy's write order, calling impl, and writing a reply the proxy can read.
/// </summary>
internal static class ServiceControlDispatcher
{
    /// <summary>
    /// Writes one reply per call. Success writes false, then the result fields. An exception from
    /// impl, or an unknown method name, writes true followed by ServerException.Serialize output,
    /// which the proxy turns back into a throw. Arguments are decoded outside the catch blocks, so
    /// a failure while reading the request is not turned into a reply and propagates out of this
    /// method.
    /// </summary>
    public static void Invoke(IServiceControl impl, string method, BinaryReader reader, BinaryWriter writer)
    {
        switch (method)
        {
            case "Ping":
                try
                {
                    impl.Ping();
                }
                catch (Exception ex)
                {
                    // On failure the error flag and exception replace the whole normal reply;
                    // break leaves the switch and, with nothing after it, the method, so the false
                    // flag below is never written for this call.
                    writer.Write(true);
                    ServerException.Serialize(writer, ex);
                    break;
                }
                // Reached only when impl returned normally; no further fields follow for a method
                // with no result.
                writer.Write(false);
                return;
            case "Create":
                {
                    // Read in the same order the proxy's Create wrote them.
                    string baseDirectory = StringIO.ReadString(reader);
                    string adminPassword = StringIO.ReadString(reader);
                    try
                    {
                        impl.Create(baseDirectory, adminPassword);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    return;
                }
            case "SetInstanceEnvironmentInfo":
                {
                    EnvironmentInfo instanceEnvironmentInfo;
                    // The presence flag decides whether an object follows; when it is false, impl
                    // receives null.
                    if (reader.ReadBoolean())
                    {
                        instanceEnvironmentInfo = EnvironmentInfo.Deserialize(reader);
                    }
                    else
                    {
                        instanceEnvironmentInfo = null;
                    }
                    try
                    {
                        impl.SetInstanceEnvironmentInfo(instanceEnvironmentInfo);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    return;
                }
            case "Start":
                {
                    // The three bools follow the directory string and are read by position:
                    // vssWriterEnabled, vssWriterExcludeIndexes, then safeMode.
                    string baseDirectory = StringIO.ReadString(reader);
                    bool vssWriterEnabled = reader.ReadBoolean();
                    bool vssWriterExcludeIndexes = reader.ReadBoolean();
                    bool safeMode = reader.ReadBoolean();
                    try
                    {
                        impl.Start(baseDirectory, vssWriterEnabled, vssWriterExcludeIndexes, safeMode);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    return;
                }
            case "Stop":
                try
                {
                    impl.Stop();
                }
                catch (Exception ex)
                {
                    writer.Write(true);
                    ServerException.Serialize(writer, ex);
                    break;
                }
                writer.Write(false);
                return;
            case "Freeze":
                {
                    // Freeze carries one bool; Thaw below reads nothing.
                    bool isLongRunning = reader.ReadBoolean();
                    try
                    {
                        impl.Freeze(isLongRunning);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    return;
                }
            case "Thaw":
                try
                {
                    impl.Thaw();
                }
                catch (Exception ex)
                {
                    writer.Write(true);
                    ServerException.Serialize(writer, ex);
                    break;
                }
                writer.Write(false);
                return;
            case "Login":
                {
                    // Declared before the try so it can be written after the catch; the catch
                    // always leaves through break, so returnValue is assigned on every path that
                    // reaches the writes.
                    MSBinaryString? returnValue;
                    ClientIdentity remoteInfo;
                    if (reader.ReadBoolean())
                    {
                        remoteInfo = ClientIdentity.Deserialize(reader);
                    }
                    else
                    {
                        remoteInfo = null;
                    }
                    // userName_ is passed by ref below, so impl may replace it; whatever value it
                    // holds after the call is what goes back to the proxy.
                    string userName_ = StringIO.ReadString(reader);
                    string password = StringIO.ReadString(reader);
                    string clientCulture = StringIO.ReadString(reader);
                    string clientUICulture = StringIO.ReadString(reader);
                    string userAgent = StringIO.ReadString(reader);
                    string machineName = StringIO.ReadString(reader);
                    bool authenticatedCloud = reader.ReadBoolean();
                    try
                    {
                        returnValue = impl.Login(remoteInfo, ref userName_, password, clientCulture, clientUICulture, userAgent, machineName, authenticatedCloud);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    // The nullable result gets a presence flag, and .Value is read only when it
                    // has a value.
                    if (returnValue != null)
                    {
                        writer.Write(true);
                        BinaryStringWriter.MSWriteBinaryString(writer, returnValue.Value);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    // Written after the result so that the proxy, reading in the same order, gets
                    // the result first and the updated name second.
                    StringIO.WriteString(writer, userName_);
                    return;
                }
            // Unlike the other cases, decoding and the call sit inside try/finally. Both streams
            // are therefore disposed once this case ends: after the reply is written, after an
            // error reply, or when decoding throws.
            case "Invoke":
                {
                    // Both start as null so the finally block has defined values even if decoding
                    // fails before either stream exists.
                    MSMemoryStream returnValue = null;
                    MSMemoryStream requestStream_ = null;
                    try
                    {
                        ClientIdentity remoteInfo;
                        if (reader.ReadBoolean())
                        {
                            remoteInfo = ClientIdentity.Deserialize(reader);
                        }
                        else
                        {
                            remoteInfo = null;
                        }
                        // sessionID has no presence flag; its bytes follow the identity block
                        // directly.
                        MSBinaryString sessionID = BinaryStringReader.MSReadBinaryString(reader, 4096);
                        string method_ = StringIO.ReadString(reader);
                        if (reader.ReadBoolean())
                        {
                            requestStream_ = MSMemoryStream.Deserialize(reader);
                        }
                        else
                        {
                            requestStream_ = null;
                        }
                        try
                        {
                            // impl receives requestStream_, but the finally below disposes it once
                            // this case ends, so impl must not use it after returning.
                            returnValue = impl.Invoke(remoteInfo, sessionID, method_, requestStream_);
                        }
                        catch (Exception ex)
                        {
                            writer.Write(true);
                            ServerException.Serialize(writer, ex);
                            break;
                        }
                        writer.Write(false);
                        if (returnValue != null)
                        {
                            writer.Write(true);
                            // Serialized into the reply before the finally disposes it; the stream
                            // impl returns is disposed by this dispatcher, not by impl.
                            returnValue.Serialize(writer);
                        }
                        else
                        {
                            writer.Write(false);
                        }
                    }
                    finally
                    {
                        // Runs after the reply is written, after the error break, or when decoding
                        // throws; either local may still be null here, for example when the
                        // request carried no stream or impl threw.
                        DisposeHelper.SafeDisposeAndNull(ref returnValue);
                        DisposeHelper.SafeDisposeAndNull(ref requestStream_);
                    }
                    // Success also leaves through break; with nothing after the switch, this ends
                    // the method just as return does in the other cases.
                    break;
                }
            case "GetServiceStatus":
                {
                    // A null status is a valid result and is sent as a false presence flag after
                    // the success flag.
                    ServiceStatus returnValue;
                    try
                    {
                        returnValue = impl.GetServiceStatus();
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    if (returnValue != null)
                    {
                        writer.Write(true);
                        returnValue.Serialize(writer);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    return;
                }
            case "AuthenticationSessionCreate":
                {
                    // Reads remoteInfo then request, each behind its own presence flag, matching
                    // the proxy's write order.
                    AuthenticationSession returnValue;
                    ClientIdentity remoteInfo;
                    if (reader.ReadBoolean())
                    {
                        remoteInfo = ClientIdentity.Deserialize(reader);
                    }
                    else
                    {
                        remoteInfo = null;
                    }
                    AuthenticationSessionRequest request;
                    if (reader.ReadBoolean())
                    {
                        request = AuthenticationSessionRequest.Deserialize(reader);
                    }
                    else
                    {
                        request = null;
                    }
                    try
                    {
                        returnValue = impl.AuthenticationSessionCreate(remoteInfo, request);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    if (returnValue != null)
                    {
                        writer.Write(true);
                        returnValue.Serialize(writer);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    return;
                }
            case "AuthenticationSessionAuthenticateOpenID":
                {
                    OpenIDAuthenticationResult returnValue;
                    // sessionId is decoded before the two strings because the proxy writes it
                    // first.
                    MSBinaryString sessionId = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    string idToken = StringIO.ReadString(reader);
                    string authorizationCode = StringIO.ReadString(reader);
                    try
                    {
                        returnValue = impl.AuthenticationSessionAuthenticateOpenID(sessionId, idToken, authorizationCode);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    if (returnValue != null)
                    {
                        writer.Write(true);
                        returnValue.Serialize(writer);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    return;
                }
            case "AuthenticationSessionAuthenticateOpenIDFromCode":
                {
                    OpenIDAuthenticationResult returnValue;
                    // Reads sessionId, then the single code string.
                    MSBinaryString sessionId = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    string code = StringIO.ReadString(reader);
                    try
                    {
                        returnValue = impl.AuthenticationSessionAuthenticateOpenIDFromCode(sessionId, code);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    if (returnValue != null)
                    {
                        writer.Write(true);
                        returnValue.Serialize(writer);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    return;
                }
            case "AuthenticationSessionOpenIDFailed":
                {
                    OpenIDAuthenticationResult returnValue;
                    // Reads sessionId, then error and errorDescription in that order.
                    MSBinaryString sessionId = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    string error = StringIO.ReadString(reader);
                    string errorDescription = StringIO.ReadString(reader);
                    try
                    {
                        returnValue = impl.AuthenticationSessionOpenIDFailed(sessionId, error, errorDescription);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    if (returnValue != null)
                    {
                        writer.Write(true);
                        returnValue.Serialize(writer);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    return;
                }
            case "AuthenticationSessionState":
                {
                    AuthenticationSessionResult returnValue;
                    // sessionId is the only argument.
                    MSBinaryString sessionId = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    try
                    {
                        returnValue = impl.AuthenticationSessionState(sessionId);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    if (returnValue != null)
                    {
                        writer.Write(true);
                        returnValue.Serialize(writer);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    return;
                }
            case "AuthenticationSessionGetProviderRedirect":
                {
                    string returnValue;
                    OpenIDState openIDState;
                    // A false flag passes null to impl as openIDState.
                    if (reader.ReadBoolean())
                    {
                        openIDState = OpenIDState.Deserialize(reader);
                    }
                    else
                    {
                        openIDState = null;
                    }
                    try
                    {
                        returnValue = impl.AuthenticationSessionGetProviderRedirect(openIDState);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    // The string is written straight after the success flag, with no presence
                    // flag, matching the proxy's StringIO.ReadString.
                    StringIO.WriteString(writer, returnValue);
                    return;
                }
            case "UserGetAuthenticationType":
                {
                    AuthenticationType returnValue;
                    string username = StringIO.ReadString(reader);
                    try
                    {
                        returnValue = impl.UserGetAuthenticationType(username);
                    }
                    catch (Exception ex)
                    {
                        writer.Write(true);
                        ServerException.Serialize(writer, ex);
                        break;
                    }
                    writer.Write(false);
                    // Sent as its Int32 value; the proxy casts it back to AuthenticationType.
                    writer.Write((int)returnValue);
                    return;
                }
            // An unrecognised name still gets a well-formed error reply, so the proxy throws
            // instead of misreading the stream. The switch compares names exactly, ordinal and
            // case-sensitive, so "ping" lands here rather than in the Ping case.
            default:
                writer.Write(true);
                ServerException.Serialize(writer, new Exception("Server method not found."));
                break;
        }
    }
}

/// <summary>
/// Exposes an IContextualServiceControl&lt;T&gt; as IServiceControl by passing the stored context
/// as the first argument of every call. Arguments, results, ref parameters and exceptions pass
/// through unchanged, since no method here catches or converts anything.
/// </summary>
internal sealed class ContextualServiceControlAdapter<T> : IServiceControl
{
    /// <summary>
    /// Both fields are set once by the constructor and shared by every call; the constructor only
    /// stores them and checks neither for null.
    /// </summary>
    private IContextualServiceControl<T> _impl;
    private T _context;

    public ContextualServiceControlAdapter(IContextualServiceControl<T> impl, T context)
    {
        _impl = impl;
        _context = context;
    }

    void IServiceControl.Ping()
    {
        _impl.Ping(_context);
    }

    void IServiceControl.Create(string baseDirectory, string adminPassword)
    {
        _impl.Create(_context, baseDirectory, adminPassword);
    }

    void IServiceControl.SetInstanceEnvironmentInfo(EnvironmentInfo instanceEnvironmentInfo)
    {
        _impl.SetInstanceEnvironmentInfo(_context, instanceEnvironmentInfo);
    }

    void IServiceControl.Start(string baseDirectory, bool vssWriterEnabled, bool vssWriterExcludeIndexes, bool safeMode)
    {
        _impl.Start(_context, baseDirectory, vssWriterEnabled, vssWriterExcludeIndexes, safeMode);
    }

    void IServiceControl.Stop()
    {
        _impl.Stop(_context);
    }

    void IServiceControl.Freeze(bool isLongRunning)
    {
        _impl.Freeze(_context, isLongRunning);
    }

    void IServiceControl.Thaw()
    {
        _impl.Thaw(_context);
    }

    MSBinaryString? IServiceControl.Login(ClientIdentity remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName, bool authenticatedCloud)
    {
        // ref userName is forwarded by reference, so a change made by _impl reaches this method's
        // caller directly.
        return _impl.Login(_context, remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName, authenticatedCloud);
    }

    MSMemoryStream IServiceControl.Invoke(ClientIdentity remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_)
    {
        // The returned stream is passed on as is; behind ServiceControlDispatcher it is serialized
        // and then disposed there.
        return _impl.Invoke(_context, remoteInfo, sessionID, method_, requestStream_);
    }

    ServiceStatus IServiceControl.GetServiceStatus()
    {
        return _impl.GetServiceStatus(_context);
    }

    AuthenticationSession IServiceControl.AuthenticationSessionCreate(ClientIdentity remoteInfo, AuthenticationSessionRequest request)
    {
        return _impl.AuthenticationSessionCreate(_context, remoteInfo, request);
    }

    OpenIDAuthenticationResult IServiceControl.AuthenticationSessionAuthenticateOpenID(MSBinaryString sessionId, string idToken, string authorizationCode)
    {
        return _impl.AuthenticationSessionAuthenticateOpenID(_context, sessionId, idToken, authorizationCode);
    }

    OpenIDAuthenticationResult IServiceControl.AuthenticationSessionAuthenticateOpenIDFromCode(MSBinaryString sessionId, string code)
    {
        return _impl.AuthenticationSessionAuthenticateOpenIDFromCode(_context, sessionId, code);
    }

    OpenIDAuthenticationResult IServiceControl.AuthenticationSessionOpenIDFailed(MSBinaryString sessionId, string error, string errorDescription)
    {
        return _impl.AuthenticationSessionOpenIDFailed(_context, sessionId, error, errorDescription);
    }

    AuthenticationSessionResult IServiceControl.AuthenticationSessionState(MSBinaryString sessionId)
    {
        return _impl.AuthenticationSessionState(_context, sessionId);
    }

    string IServiceControl.AuthenticationSessionGetProviderRedirect(OpenIDState openIDState)
    {
        return _impl.AuthenticationSessionGetProviderRedirect(_context, openIDState);
    }

    AuthenticationType IServiceControl.UserGetAuthenticationType(string username)
    {
        return _impl.UserGetAuthenticationType(_context, username);
    }
}

/// <summary>
/// Applies the same forwarding to IInstanceManagementService: every call gains _context as its
/// first argument and otherwise passes through, including instanceID where the interface method
/// takes one.
/// </summary>
internal sealed class ContextualInstanceManagerAdapter<T> : IInstanceManagementService
{
    /// <summary>
    /// Set once by the constructor and shared by every call; neither field is checked for null.
    /// </summary>
    private IContextualInstanceManager<T> _impl;
    private T _context;

    public ContextualInstanceManagerAdapter(IContextualInstanceManager<T> impl, T context)
    {
        _impl = impl;
        _context = context;
    }

    void IInstanceManagementService.Ping()
    {
        _impl.Ping(_context);
    }

    ServiceStatusReport IInstanceManagementService.GetServiceStatus()
    {
        return _impl.GetServiceStatus(_context);
    }

    InstanceInfo[] IInstanceManagementService.GetActiveInstances()
    {
        return _impl.GetActiveInstances(_context);
    }

    void IInstanceManagementService.CreateInstance(string instanceID, InstanceConfig config, string adminPassword)
    {
        _impl.CreateInstance(_context, instanceID, config, adminPassword);
    }

    void IInstanceManagementService.ControlInstance(string instanceID, InstanceControlCode controlCode)
    {
        _impl.ControlInstance(_context, instanceID, controlCode);
    }

    void IInstanceManagementService.LockInstance(string instanceID)
    {
        _impl.LockInstance(_context, instanceID);
    }

    void IInstanceManagementService.UnlockInstance(string instanceID)
    {
        _impl.UnlockInstance(_context, instanceID);
    }

    void IInstanceManagementService.FreezeInstances(string[] instanceIDs, bool isLongRunning)
    {
        // The instanceIDs array reference is forwarded as received, along with isLongRunning.
        _impl.FreezeInstances(_context, instanceIDs, isLongRunning);
    }

    void IInstanceManagementService.ThawInstances(string[] instanceIDs)
    {
        _impl.ThawInstances(_context, instanceIDs);
    }

    MSBinaryString? IInstanceManagementService.Login(string instanceID, ClientIdentity remoteInfo, ref string userName, string password, string clientCulture, string clientUICulture, string userAgent, string machineName)
    {
        // Unlike IServiceControl.Login, this signature has no authenticatedCloud flag; userName is
        // again forwarded by ref, so _impl's change reaches the caller.
        return _impl.Login(_context, instanceID, remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName);
    }

    MSMemoryStream IInstanceManagementService.Invoke(string instanceID, ClientIdentity remoteInfo, MSBinaryString sessionID, string method_, MSMemoryStream requestStream_)
    {
        // The returned stream goes back to the caller unchanged; this adapter neither reads nor
        // disposes it.
        return _impl.Invoke(_context, instanceID, remoteInfo, sessionID, method_, requestStream_);
    }

    void IInstanceManagementService.CreateDirectory(string path)
    {
        // The path goes to _impl unchanged; the adapter does no validation of its own.
        _impl.CreateDirectory(_context, path);
    }

    ServerDirectoryEntry[] IInstanceManagementService.GetDirectories(string path)
    {
        return _impl.GetDirectories(_context, path);
    }

    AuthenticationSession IInstanceManagementService.AuthenticationSessionCreate(string instanceID, ClientIdentity remoteInfo, AuthenticationSessionRequest request)
    {
        return _impl.AuthenticationSessionCreate(_context, instanceID, remoteInfo, request);
    }

    OpenIDAuthenticationResult IInstanceManagementService.AuthenticationSessionAuthenticateOpenID(string instanceID, MSBinaryString sessionId, string idToken, string authorizationCode)
    {
        return _impl.AuthenticationSessionAuthenticateOpenID(_context, instanceID, sessionId, idToken, authorizationCode);
    }

    OpenIDAuthenticationResult IInstanceManagementService.AuthenticationSessionAuthenticateOpenIDFromCode(string instanceID, MSBinaryString sessionId, string code)
    {
        return _impl.AuthenticationSessionAuthenticateOpenIDFromCode(_context, instanceID, sessionId, code);
    }

    OpenIDAuthenticationResult IInstanceManagementService.AuthenticationSessionOpenIDFailed(string instanceID, MSBinaryString sessionId, string error, string errorDescription)
    {
        return _impl.AuthenticationSessionOpenIDFailed(_context, instanceID, sessionId, error, errorDescription);
    }

    AuthenticationSessionResult IInstanceManagementService.AuthenticationSessionState(string instanceID, MSBinaryString sessionId)
    {
        return _impl.AuthenticationSessionState(_context, instanceID, sessionId);
    }

    string IInstanceManagementService.AuthenticationSessionGetProviderRedirect(string instanceID, OpenIDState openIDState)
    {
        return _impl.AuthenticationSessionGetProviderRedirect(_context, instanceID, openIDState);
    }

    AuthenticationType IInstanceManagementService.UserGetAuthenticationType(string instanceID, string username)
    {
        return _impl.UserGetAuthenticationType(_context, instanceID, username);
    }
}
