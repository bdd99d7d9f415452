/*
 * Implements IServiceController on the calling side: each call is sent as a method name plus a
 * request stream through the RequestDispatch delegate, and the reply stream is then read. The
 * reply starts with a boolean. True means a serialized ServerException follows, which is thrown
 * here; false means success. ServiceRequestHandler writes this same layout, so the two must change
 * together.
 */
using System;
using System.IO;
using RalviRio.Common.Interfaces;
using RalviRio.Core;

	internal sealed class ServiceClientProxy: IServiceController
	{
		public ServiceClientProxy( RequestDispatch dispatch )
		{
			if ( dispatch == null )
			{
				throw new ArgumentNullException( nameof( dispatch ) );
			}
			_dispatch = dispatch;
		}

		void IServiceController.Ping()
		{
			// The call takes no arguments, so the request stream is dispatched empty.
			using ( var requestStream = new MSMemoryStream() )
			using ( new BinaryWriter( requestStream ) )
				using ( var responseStream = _dispatch( method: "Ping", requestStream: requestStream ) )
				{
					var reader = new BinaryReader( responseStream );

					if ( reader.ReadBoolean() )
					{
						throw ServerException.Deserialize( reader );
					}
				}
		}

		ContextServiceStatus IServiceController.GetServiceStatus()
		{
			using ( var requestStream = new MSMemoryStream() )
			using ( new BinaryWriter( requestStream ) )
				using ( var responseStream = _dispatch( method: "GetServiceStatus", requestStream: requestStream ) )
				{
					var reader = new BinaryReader( responseStream );

					if ( reader.ReadBoolean() )
					{
						throw ServerException.Deserialize( reader );
					}

					ContextServiceStatus result;
					// A second boolean says whether a status follows; false yields null.
					if ( reader.ReadBoolean() )
					{
						result = ContextServiceStatus.Deserialize( reader );
					}
					else
					{
						result = null;
					}
					return result;
				}
		}

		void IServiceController.ReloadBranding()
		{
			using ( var requestStream = new MSMemoryStream() )
			using ( new BinaryWriter( requestStream ) )
				using ( var responseStream = _dispatch( method: "ReloadBranding", requestStream: requestStream ) )
				{
					var reader = new BinaryReader( responseStream );

					if ( reader.ReadBoolean() )
					{
						throw ServerException.Deserialize( reader );
					}
				}
		}

		/// <summary>
		/// Carries one call: it takes the method name and request stream and returns the reply
		/// stream, which the proxy disposes after reading.
		/// </summary>
		public delegate Stream RequestDispatch( string method, Stream requestStream );

		RequestDispatch _dispatch;
	}
