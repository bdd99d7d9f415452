/*
 * Reads switches and positional values from the process command line, rescanning
 * Environment.GetCommandLineArgs on every call and skipping element 0, the program path. A switch
 * starts with '/' or '-', and the text after that prefix is compared to the name
 * case-insensitively as a prefix; string and int values follow one separator character after the
 * name, as in -port=8080. Each named getter scans to the end, so the last matching switch wins,
 * and an absent switch yields the default. The static constructor runs once before the class is
 * first used and sets ArgumentFlagSet if any of three lookup-provided switch names appears.
 */
using System;

namespace CommandLine {
    internal class CommandLineArgs {
        /// <summary>
        /// Only ever set to true, never reset, once any of the three switches checked in
        /// ParseFlagArguments is seen.
        /// </summary>
        internal static bool ArgumentFlagSet;

        static CommandLineArgs() {
            ArgumentFlagSet = false;

            ParseFlagArguments();
        }

        internal static string GetStringArgument(string name, string defaultValue) {
            string value = defaultValue;

            string[] args = Environment.GetCommandLineArgs();

            for (int i = 1; i < args.Length; i++) {
                ParseStringArgument(args[i], name, ref value);
            }

            return value;
        }

        /// <summary>
        /// Returns the index-th argument, counting from zero, that does not start with '/' or '-';
        /// switches do not advance the count. With fewer positional arguments, defaultValue comes
        /// back because value is reset after each non-matching hit.
        /// </summary>
        internal static string GetStringArgumentAt(int index, string defaultValue) {
            string value = defaultValue;

            string[] args = Environment.GetCommandLineArgs();
            int wantedArgument = 0;

            for (int i = 1; i < args.Length; i++) {
                if( TryGetPositionalArgument(args[i], ref value) ) {
                    if( index == wantedArgument ) {
                        return value;
                    }

                    value = defaultValue;
                    wantedArgument +=1;
                }
            }

            return value;
        }

        /// <summary>
        /// Any matching switch sets the result to true and none sets it to false, so the default
        /// only matters when the switch is absent.
        /// </summary>
        internal static bool GetBoolArgument(string name, bool defaultValue) {
            bool value = defaultValue;

            string[] args = Environment.GetCommandLineArgs();

            for (int i = 1; i < args.Length; i++) {
                ParseBoolArgument(args[i], name, ref value);
            }

            return value;
        }

        internal static int GetIntArgument( string name, int defaultValue ) {
            int value = defaultValue;

            string[] args = Environment.GetCommandLineArgs();

            for( int i = 1; i < args.Length; i++ ) {
                ParseIntArgument( args[ i ], name, ref value );
            }

            return value;
        }

        private static void ParseBoolArgument(string argument, string name, ref bool value) {
            // Guards the Substring below: the argument must hold the prefix character plus the
            // full name.
            if (argument.Length < name.Length + 1) {
                return;
            }

            if ('/' != argument[0] && '-' != argument[0]) {
                return;
            }

            if (argument.Substring(1, name.Length).ToLower() == name.ToLower()) {
                value = true;
            }
        }

        private static void ParseIntArgument(string argument, string name, ref int value) {
            // Requires prefix, name, separator and at least one value character; for name "port"
            // the minimum length is 7, so "-port=8" passes and "-port=" is ignored.
            if( argument.Length < name.Length + 3 ) {
                return;
            }

            if( '/' != argument[ 0 ] && '-' != argument[ 0 ] ) {
                return;
            }

            if( argument.Substring( 1, name.Length ).ToLower() == name.ToLower() ) {
                try {
                    // The character right after the name is skipped without being compared; for
                    // "-port=8080" this takes Substring(6, 4), "8080". Text that Convert.ToInt32
                    // cannot parse leaves the previous value in place.
                    value = Convert.ToInt32( argument.Substring( name.Length + 2, argument.Length - name.Length - 2 ) );
                } catch {
                }
            }
        }

        private static bool TryGetPositionalArgument(string argument, ref string value) {
            // Anything not starting with a switch prefix counts as positional.
            if ('/' == argument[0] || '-' == argument[0]) {
                return false;
            }

            value = argument;

            return true;
        }

        private static void ParseStringArgument( string argument, string name, ref string value ) {
            if( argument.Length < name.Length + 3 ) {
                return;
            }

            if( '/' != argument[ 0 ] && '-' != argument[ 0 ] ) {
                return;
            }

            if( argument.Substring( 1, name.Length ).ToLower() == name.ToLower() ) {
                // Same layout as ParseIntArgument, but the rest is taken as is, so "-name=a=b"
                // yields "a=b".
                value = argument.Substring( name.Length + 2, argument.Length - name.Length - 2 );
            }
        }

        private static void ParseFlagArguments() {
            string[] args = Environment.GetCommandLineArgs();

            for (int i = 1; i < args.Length; i++) {
                // Any one of the three names sets the same flag.
                ParseBoolArgument(args[i], string.Intern(StringResources.StringLookup.GetString("", 1441118388)), ref ArgumentFlagSet);
                ParseBoolArgument(args[i], string.Intern(StringResources.StringLookup.GetString("", 1098346800)), ref ArgumentFlagSet);
                ParseBoolArgument(args[i], string.Intern(StringResources.StringLookup.GetString("", 1648947236)), ref ArgumentFlagSet);
            }
        }
    }
}
