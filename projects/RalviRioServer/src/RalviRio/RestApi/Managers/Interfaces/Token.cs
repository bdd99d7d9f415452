/*
 * Holds a login token as a type and a string value, both set once by the constructor.
 */
using System;

namespace RalviRio.RestApi.Managers.Interfaces
{
    public sealed class Token
    {
        public Token(TokenType type, string value)
        {
            this.Type = type;
            this.Value = value;
        }

        public TokenType Type { get; private set; }

        public string Value { get; private set; }
    }
}
