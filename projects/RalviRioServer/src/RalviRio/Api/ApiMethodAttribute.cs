/*
 * Attribute describing an API method name and its argument names, where a name in square brackets
 * marks an optional argument; BeforeInvokeMethod checks the supplied arguments against that list.
 */
using System;

namespace RalviRio.Api
{
    public class ApiMethodAttribute : Attribute
    {
        private string _method;
        private string[] _arguments;
        private bool _needsTerminalID;

        public ApiMethodAttribute(string method)
        {
            // A null method name is refused at construction, and NeedsTerminalID starts false.
            if (method == null) { throw new ArgumentNullException("method"); }
            _method = method;
            _needsTerminalID = false;
        }

        public string Method
        {
            get { return _method; }
        }

        /// <summary>
        /// Reads and writes the argument list as one string, using the PathUtils helpers with a
        /// space as the separator.
        /// </summary>
        public string Arguments
        {
            get { return PathUtils.DelimitedText.Join(_arguments, ' ', false); }
            set { _arguments = PathUtils.DelimitedText.Split(value, ' '); }
        }

        public string[] ArgumentsArray
        {
            get { return _arguments; }
            set { _arguments = value; }
        }

        public bool NeedsTerminalID
        {
            get { return _needsTerminalID; }
            set { _needsTerminalID = value; }
        }

        /// <summary>
        /// With no declared arguments, any supplied argument throws; otherwise every supplied name
        /// must match a declared name, either bare or bracketed, and every unbracketed declared
        /// name must be present.
        /// </summary>
        public void BeforeInvokeMethod(HeaderCollection args)
        {
            if (_arguments == null)
            {
                if (args.Count != 0) { throw new ArgumentException("Unexpected argument."); }
                return;
            }
            foreach (string name in args.Names)
            {
                if (Array.IndexOf<string>(_arguments, name) == -1  &&  Array.IndexOf<string>(_arguments, "["+name+"]") == -1)
                {
                    throw new ArgumentException("Unexpected argument \"" + name + "\".");
                }
            }
            foreach (string name in _arguments)
            {
                if (name[0] != '[' && args[name] == null)
                {
                    throw new ArgumentException("Argument \"" + name + "\" is required.");
                }
            }
        }
    }
}
