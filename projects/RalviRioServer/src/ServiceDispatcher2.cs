/*
 * Serves requests on the receiving side. Given an IInstanceHost, a method name and a reader
 * positioned at the arguments, it decodes them in the order RemoteServiceProxy writes them, calls
 * the matching host method and writes the response. Each case writes a boolean error flag first.
 * An exception from the host call is written as true plus the serialized exception, so the proxy
 * rethrows it as a ServerException. On success the flag is false and the result, ref and out
 * values follow, with objects framed by presence booleans. Unlisted names get an error response.
 */
using System;
using System.IO;
using RalviRio.Core;
using RalviRio.Common.Interfaces;


/// <summary>
/// Holds no state. Everything comes from the arguments, so calls share only what impl itself
/// shares.
/// </summary>
internal static class ServiceDispatcher2
{

    /// <summary>
    /// method is matched by exact, case-sensitive string comparison against the names the proxy
    /// sends. reader must hold the request body, and writer receives the whole response.
    /// </summary>
    public static void Invoke(IInstanceHost impl, string method, BinaryReader reader, BinaryWriter writer)
    {
        switch (method)
        {
            case "Ping":
                {
                    // There is nothing to read. The response is just the flag, which is false
                    // after a normal return.
                    try
                    {
                        impl.Ping();
                    }
                    catch (System.Exception e__)
                    {
                        // The catch writes true and the serialized exception, then returns so the
                        // false flag below is skipped. Exactly one flag is written per call, and
                        // the proxy rebuilds this exception and throws it.
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    return;
                }
            case "Create":
                {
                    // Arguments are read before the try block. An exception while decoding them
                    // therefore leaves this method instead of producing an error flag; only
                    // exceptions from the host call itself become error responses.
                    string baseDirectory = SerializationHelper.ReadString(reader);
                    string adminPassword = SerializationHelper.ReadString(reader);
                    try
                    {
                        impl.Create(baseDirectory, adminPassword);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    return;
                }
            case "SetInstanceEnvironmentInfo":
                {
                    // The presence boolean decides between deserializing and null, mirroring the
                    // proxy's write.
                    InstanceEnvironmentInfo instanceEnvironmentInfo;
                    if (reader.ReadBoolean())
                    {
                        instanceEnvironmentInfo = InstanceEnvironmentInfo.Deserialize(reader);
                    }
                    else
                    {
                        instanceEnvironmentInfo = null;
                    }
                    try
                    {
                        impl.SetInstanceEnvironmentInfo(instanceEnvironmentInfo);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    return;
                }
            case "Start":
                {
                    // Read order must match the proxy: the string, then the three booleans.
                    // Booleans are positional, so a swap would exchange meanings without any
                    // error.
                    string baseDirectory = SerializationHelper.ReadString(reader);
                    bool vssWriterEnabled = reader.ReadBoolean();
                    bool vssWriterExcludeIndexes = reader.ReadBoolean();
                    bool safeMode = reader.ReadBoolean();
                    try
                    {
                        impl.Start(baseDirectory, vssWriterEnabled, vssWriterExcludeIndexes, safeMode);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    return;
                }
            case "Stop":
                {
                    // Stop and Thaw follow the Ping shape: no arguments, and only the status flag
                    // in the response.
                    try
                    {
                        impl.Stop();
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    return;
                }
            case "Freeze":
                {
                    // Freeze reads its single boolean before the call; the matching Thaw case
                    // below takes no arguments.
                    bool isLongRunning = reader.ReadBoolean();
                    try
                    {
                        impl.Freeze(isLongRunning);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    return;
                }
            case "Thaw":
                {
                    try
                    {
                        impl.Thaw();
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    return;
                }
            case "Login":
                {
                    // R__ is declared before the try so the result assigned inside it can be
                    // written after it.
                    MSBinaryString? R__;
                    RemoteClientInfo remoteInfo;
                    if (reader.ReadBoolean())
                    {
                        remoteInfo = RemoteClientInfo.Deserialize(reader);
                    }
                    else
                    {
                        remoteInfo = null;
                    }
                    // userName is a local passed by ref. The host may change it, and the value
                    // after the call is what gets sent back.
                    string userName = SerializationHelper.ReadString(reader);
                    string password = SerializationHelper.ReadString(reader);
                    string clientCulture = SerializationHelper.ReadString(reader);
                    string clientUICulture = SerializationHelper.ReadString(reader);
                    string userAgent = SerializationHelper.ReadString(reader);
                    string machineName = SerializationHelper.ReadString(reader);
                    bool authenticatedCloud = reader.ReadBoolean();
                    string trustedDeviceToken = SerializationHelper.ReadString(reader);
                    // The host call assigns both out values. The compiler accepts their use after
                    // the try because the catch always returns.
                    bool mfaCodeRequired;
                    string mfaSecret;
                    try
                    {
                        R__ = impl.Login(remoteInfo, ref userName, password, clientCulture, clientUICulture, userAgent, machineName,
                            authenticatedCloud, trustedDeviceToken, out mfaCodeRequired, out mfaSecret);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    // The false flag is written only after the call returned, so a host exception
                    // never leaves a partial result in the response.
                    writer.Write(false);
                    // A present session value is written with its flag and .Value, and an absent
                    // one as a lone false. userName, mfaCodeRequired and mfaSecret then follow in
                    // the order the proxy reads them.
                    if (R__ != null)
                    {
                        writer.Write(true);
                        BinaryStringWriter.MSWriteBinaryString(writer, R__.Value);
                    }
                    else
                    {
                        writer.Write(false);
                    }
                    SerializationHelper.WriteString(writer, userName);
                    writer.Write(mfaCodeRequired);
                    SerializationHelper.WriteString(writer, mfaSecret);
                    return;
                }
            case "UnlockSessionWithMfaCode":
                {
                    RemoteClientInfo remoteInfo;
                    // remoteInfo uses the same presence framing as in Login and may reach the host
                    // as null.
                    if (reader.ReadBoolean())
                    {
                        remoteInfo = RemoteClientInfo.Deserialize(reader);
                    }
                    else
                    {
                        remoteInfo = null;
                    }
                    // The session id is read directly, with no presence flag, using the same 4096
                    // argument as the other session ids here.
                    MSBinaryString sessionID = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    string mfaCode = SerializationHelper.ReadString(reader);
                    bool requestTrustedDeviceToken = reader.ReadBoolean();
                    bool R__;
                    string trustedDeviceToken;
                    try
                    {
                        R__ = impl.UnlockSessionWithMfaCode(remoteInfo, sessionID, mfaCode, requestTrustedDeviceToken, out trustedDeviceToken);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    // The boolean result comes first, then the token string, matching the proxy's
                    // read order.
                    writer.Write(false);
                    writer.Write(R__);
                    SerializationHelper.WriteString(writer, trustedDeviceToken);
                    return;
                }
            // Invoke is the only case that holds disposable streams, hence the extra outer try
            // with a finally.
            case "Invoke":
                {
                    // Both start null so the finally block sees a defined value on every path,
                    // including when decoding stops before requestStream_ is assigned.
                    MSMemoryStream R__ = null;
                    MSMemoryStream requestStream_ = null;
                    // Unlike the other cases, decoding sits inside the outer try. The finally
                    // still runs if reading the arguments throws, but that exception still
                    // propagates out of this method.
                    try
                    {
                        RemoteClientInfo remoteInfo;
                        // Read order: remoteInfo with its presence flag, the session id, the inner
                        // method name, then the optional payload.
                        if (reader.ReadBoolean())
                        {
                            remoteInfo = RemoteClientInfo.Deserialize(reader);
                        }
                        else
                        {
                            remoteInfo = null;
                        }
                        MSBinaryString sessionID = BinaryStringReader.MSReadBinaryString(reader, 4096);
                        // method_ is passed to impl.Invoke untouched. It is separate from the
                        // outer name this switch matched, which is Invoke here.
                        string method_ = SerializationHelper.ReadString(reader);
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
                            // impl receives the deserialized request payload, which this case
                            // disposes after the response is written.
                            R__ = impl.Invoke(remoteInfo, sessionID, method_, requestStream_);
                        }
                        catch (System.Exception e__)
                        {
                            writer.Write(true);
                            ServerException.Serialize((BinaryWriter)writer, e__);
                            return;
                        }
                        writer.Write(false);
                        // The result payload is serialized into the writer before the finally
                        // disposes it. The host's returned stream is consumed here and must not be
                        // used by the host afterwards.
                        if (R__ != null)
                        {
                            writer.Write(true);
                            R__.Serialize(writer);
                        }
                        else
                        {
                            writer.Write(false);
                        }
                    }
                    finally
                    {
                        // Both streams are passed by ref to DisposeHelper.SafeDisposeAndNull on
                        // every exit path, including the early return after an error response.
                        DisposeHelper.SafeDisposeAndNull(ref R__);
                        DisposeHelper.SafeDisposeAndNull(ref requestStream_);
                    }
                    return;
                }

            case "GetServiceStatus":
                {
                    ServiceStatus R__;
                    try
                    {
                        R__ = impl.GetServiceStatus();
                    }
                    catch (Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    // A null status is sent as a false flag, and the proxy turns it back into
                    // null.
                    if (R__ != null)
                    {
                        writer.Write(true);
                        ((ServiceStatus)R__).Serialize(writer);
                        // Returning after the object keeps the false flag below from also being
                        // written.
                        return;
                    }
                    writer.Write(false);
                    return;
                }

            case "AuthenticationSessionCreate":
                {
                    AuthenticationSession2 R__;
                    RemoteClientInfo remoteInfo;
                    if (reader.ReadBoolean())
                    {
                        remoteInfo = RemoteClientInfo.Deserialize(reader);
                    }
                    else
                    {
                        remoteInfo = null;
                    }
                    // The second optional object is read only after remoteInfo, because the proxy
                    // writes them in that order.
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
                        R__ = impl.AuthenticationSessionCreate(remoteInfo, request);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    if (R__ != null)
                    {
                        writer.Write(true);
                        R__.Serialize(writer);
                        return;
                    }
                    writer.Write(false);
                    return;
                }

            case "AuthenticationSessionAuthenticateOpenID":
                {
                    OpenIdAuthenticationResult R__;
                    // The three OpenID cases read the session id first and then their strings,
                    // matching the proxy's layouts.
                    MSBinaryString id = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    string idToken = SerializationHelper.ReadString(reader);
                    string authorizationCode = SerializationHelper.ReadString(reader);
                    try
                    {
                        R__ = impl.AuthenticationSessionAuthenticateOpenID(id, idToken, authorizationCode);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    // After a false error flag, a second boolean says whether a result object
                    // follows, so success with a null result costs two booleans.
                    if (R__ != null)
                    {
                        writer.Write(true);
                        R__.Serialize(writer);
                        return;
                    }
                    writer.Write(false);
                    return;
                }

            case "AuthenticationSessionAuthenticateOpenIDFromCode":
                {
                    OpenIdAuthenticationResult R__;
                    MSBinaryString id = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    string code = SerializationHelper.ReadString(reader);
                    try
                    {
                        R__ = impl.AuthenticationSessionAuthenticateOpenIDFromCode(id, code);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    if (R__ != null)
                    {
                        writer.Write(true);
                        R__.Serialize(writer);
                        return;
                    }
                    writer.Write(false);
                    return;
                }

            case "AuthenticationSessionOpenIDFailed":
                {
                    OpenIdAuthenticationResult R__;
                    MSBinaryString id = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    string error = SerializationHelper.ReadString(reader);
                    string errorDescription = SerializationHelper.ReadString(reader);
                    try
                    {
                        R__ = impl.AuthenticationSessionOpenIDFailed(id, error, errorDescription);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    if (R__ != null)
                    {
                        writer.Write(true);
                        R__.Serialize(writer);
                        return;
                    }
                    writer.Write(false);
                    return;
                }

            case "AuthenticationSessionState":
                {
                    AuthenticationSessionState3 R__;
                    MSBinaryString id = BinaryStringReader.MSReadBinaryString(reader, 4096);
                    // keepSession is forwarded unchanged to the host.
                    bool keepSession = reader.ReadBoolean();
                    try
                    {
                        R__ = impl.AuthenticationSessionState(id, keepSession);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    if (R__ != null)
                    {
                        writer.Write(true);
                        R__.Serialize(writer);
                        return;
                    }
                    writer.Write(false);
                    return;
                }

            case "AuthenticationSessionGetProviderRedirect":
                {
                    string R__;
                    OpenIdState openIDState;
                    // When the flag is false, openIDState stays null and the host receives null.
                    if (reader.ReadBoolean())
                    {
                        openIDState = OpenIdState.Deserialize(reader);
                    }
                    else
                    {
                        openIDState = null;
                    }
                    try
                    {
                        R__ = impl.AuthenticationSessionGetProviderRedirect(openIDState);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }
                    writer.Write(false);
                    // The redirect string is written with no presence flag; the proxy reads it
                    // directly with ReadString.
                    SerializationHelper.WriteString(writer, R__);
                    
                    return;
                }

            case "UserGetAuthenticationType":
                {
                    AuthenticationType2 R__;
                    // username is read with no presence flag, matching the proxy's WriteString.
                    string username = SerializationHelper.ReadString(reader);
                    try
                    {
                        R__ = impl.UserGetAuthenticationType(username);
                    }
                    catch (System.Exception e__)
                    {
                        writer.Write(true);
                        ServerException.Serialize((BinaryWriter)writer, e__);
                        return;
                    }

                    writer.Write(false);
                    // The enum is sent as its 32-bit integer value. For example, a member with
                    // value 2 is written as the four bytes of Int32 2, and the proxy casts it
                    // back.
                    writer.Write((int)R__);

                    return;
                }

            // Unknown names, including misspelt or differently cased ones, get an error response
            // whose exception message is Server method not found. The proxy therefore throws
            // rather than misreading the stream.
            default:
                writer.Write(true);
                ServerException.Serialize(writer, new Exception("Server method not found."));
                return;
        }
    }
}
