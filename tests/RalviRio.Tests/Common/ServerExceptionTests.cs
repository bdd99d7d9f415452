/*
 * Writes exceptions with ServerException.Serialize into a MemoryStream and reads them back with
 * Deserialize. Login, delay and access-denied exceptions keep their type and data. Other
 * exceptions return as a plain ServerException with their message and code.
 */
using System;
using System.IO;
using RalviRio.Common.Interfaces;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>An error goes over the RPC through ServerException.Serialize and comes back through Deserialize.</summary>
    public class ServerExceptionTests
    {
        private static Exception RoundTrip(Exception ex)
        {
            var stream = new MemoryStream();
            ServerException.Serialize(new BinaryWriter(stream), ex);
            // After writing, the stream stands at its end, so it is rewound before Deserialize
            // reads it.
            stream.Position = 0;
            return ServerException.Deserialize(new BinaryReader(stream));
        }

        [Fact]
        public void KeepsLoginErrorsTheirTypeAndOthersTheirMessageAndCode()
        {
            Assert.Equal("wrong password", Assert.IsType<ServerLoginFailedException>(RoundTrip(new ServerLoginFailedException("wrong password"))).Message);
            Assert.Equal(30, Assert.IsType<LoginDelayedException>(RoundTrip(new LoginDelayedException("wait", 30))).DelayedBySeconds);
            // ErrorCode is a long, so the ApiErrorCode value is cast before comparing.
            Assert.Equal((long)ApiErrorCode.AccessDenied, Assert.IsType<ServerAccessDeniedException>(RoundTrip(new ServerAccessDeniedException())).ErrorCode);

            var notFound = Assert.IsType<ServerException>(RoundTrip(new ServerException("User not found.", ApiErrorCode.ResourceNotFound)));
            Assert.Equal("User not found.", notFound.Message);
            Assert.Equal((long)ApiErrorCode.ResourceNotFound, notFound.ErrorCode);

            // UserErrorException does not keep its own type: it returns as ServerException, with
            // its code still set.
            var userError = Assert.IsType<ServerException>(RoundTrip(new UserErrorException("bad name", ApiErrorCode.Conflict)));
            Assert.Equal((long)ApiErrorCode.Conflict, userError.ErrorCode);
        }
    }
}
