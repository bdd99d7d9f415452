/*
 * Checks ArgumentValidator from both sides. One test gives each validator a bad value and expects
 * a particular exception type. The other gives good values and expects no exception at all.
 */
using System;
using Xunit;

namespace RalviRio.Tests.Common
{
    /// <summary>The API methods rest on ArgumentValidator refusing bad arguments with the exception RequestValidator maps to an error.</summary>
    public class ArgumentValidatorTests
    {
        [Fact]
        public void RefusesMissingOutOfRangeAndMalformedValues()
        {
            // The null user name must carry back the parameter name it was given, so the
            // exception's ParamName is "userName".
            Assert.Equal("userName", Assert.Throws<ArgumentNullException>(() => ArgumentValidator.UserName(null, "userName")).ParamName);
            // Zero is the edge: PositiveNonZeroInteger refuses it as out of range, while 1 passes
            // in the other test.
            Assert.Throws<ArgumentOutOfRangeException>(() => ArgumentValidator.PositiveNonZeroInteger(0, "gid"));
            Assert.Throws<ArgumentOutOfRangeException>(() => ArgumentValidator.ProfileType('X', "type"));
            Assert.Throws<ArgumentException>(() => ArgumentValidator.Guid("no-guid", "srid"));
            Assert.Throws<ArgumentException>(() => ArgumentValidator.EmailAddress("user@", "mailAddress"));
            Assert.Throws<ArgumentException>(() => ArgumentValidator.HeaderHash("0123", "headerHash"));
        }

        [Fact]
        public void AcceptsValidValuesAndNullWhereOptional()
        {
            ArgumentValidator.UserName("jdoe", "userName");
            ArgumentValidator.PositiveNonZeroInteger(1, "gid");
            ArgumentValidator.ProfileType('E', "type");
            ArgumentValidator.Guid(Guid.NewGuid().ToString(), "srid");
            ArgumentValidator.EmailAddress("jdoe@example.com", "mailAddress");
            // The OrNull variants accept null, where UserName itself throws ArgumentNullException.
            ArgumentValidator.UserNameOrNull(null, "filterUserName");
            ArgumentValidator.HeaderHashOrNull(null, "headerHash");
        }
    }
}
