/*
 * Holds one interned string constant, and the private constructor prevents instances.
 */
namespace ImapServer {
    using System;

    internal sealed class Literals {
        private Literals() {
        }

        public static readonly String Placeholder=String.Intern(@"");
    }
}
