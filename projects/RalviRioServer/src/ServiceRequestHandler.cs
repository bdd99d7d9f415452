/*
 * Runs a named call against an IServiceController on the serving side and writes the reply in the
 * layout ServiceClientProxy reads. On success it writes a leading false and then any result; on
 * failure it writes true and a serialized exception. The reader is never consulted, because none
 * of the three methods takes arguments.
 */
using System;
using System.IO;
using RalviRio.Common.Interfaces;

	static class ServiceRequestHandler
	{

		public static void Invoke( IServiceController impl, string method, BinaryReader reader, BinaryWriter writer )
		{
			switch ( method )
			{
				case "Ping":
					try
					{
						impl.Ping();
					}
					catch ( Exception x )
					{
						writer.Write( true );
						ServerException.Serialize( writer, x );
						return;
					}
					writer.Write( false );
					return;

				case "GetServiceStatus":
					ContextServiceStatus get_service_status__result;
					try
					{
						get_service_status__result = impl.GetServiceStatus();
					}
					catch ( Exception x )
					{
						writer.Write( true );
						ServerException.Serialize( writer, x );
						return;
					}
					writer.Write( false );
					if ( get_service_status__result != null )
					{
						writer.Write( true );
						get_service_status__result.Serialize( writer );
					}
					else
					{
						writer.Write( false );
					}
					return;

				case "ReloadBranding":
					try
					{
						impl.ReloadBranding();
					}
					catch ( Exception x )
					{
						writer.Write( true );
						ServerException.Serialize( writer, x );
						return;
					}
					writer.Write( false );
					return;

				// An unknown method name is reported through the same error layout instead of
				// being thrown, so the caller receives a ServerException.
				default:
					writer.Write( true );
					ServerException.Serialize( writer, new Exception( "Server method not found." ) );
					return;
			}
		}

	}
