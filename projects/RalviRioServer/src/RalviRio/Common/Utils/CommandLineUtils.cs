using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using MSCmdline;
#nullable disable

namespace RalviRio.Common.Utils
{
   /// <summary>
   /// Utilities for processing command lines.
   /// </summary>
   public static class CommandLineUtils
   {
      #region Public Methods
  
      /// <summary>
      /// Parses a commandline and converts the resulting arguments to string array.
      /// Returned string array doesn't include the first string, which usually contains the program name.
      /// </summary>
      public static string[] CommandLineToArgs(string commandLine)
      {
         var argCount = 0;
         var buf = NativeMethods.CommandLineToArgvW("filename.exe " + commandLine, out argCount);
         if (buf == IntPtr.Zero)
         {
            throw new Win32Exception();
         }
         try
         {
            var args = new string[argCount - 1];
            for (var i = 1; i < argCount; i++)
            {
               // Marshal the array of pointers
               var p = Marshal.ReadIntPtr(buf, i * Marshal.SizeOf(typeof(IntPtr)));
               // Returned string is copied into the array
               args[i - 1] = Marshal.PtrToStringUni(p);
            }
            return args;
         }
         finally
         {
            // The returned array must be freed (Note: LocalFree is in kernel32.dll)
            NativeMethods.LocalFree(buf);
         }
      }

      /// <summary>
      /// Joins several command line arguments into an argument string compatible
      /// with the escaping rules used by Windows CommandLineToArgvW function.
      /// 
      /// The arguments passed are embedded inside quotes if required, including arguments
      /// and empty arguments.
      /// 
      /// Method <see cref="SplitCommandLine"/> can be used to split a command line back into
      /// and array of arguments.
      /// </summary>
      /// <param name="args">Command line arguments to escape and join.</param>
      /// <returns>The quoted and joined arguments.</returns>
      public static string JoinCommandLine(params string[] args)
      {
         return JoinCommandLine(true, args);
      }

      /// <summary>
      /// Joins several command line arguments into an argument string compatible
      /// with the escaping rules used by Windows CommandLineToArgvW function.
      /// 
      /// The arguments passed are embedded inside quotes only if required, empty
      /// arguments are passed using a pair of quotes.
      /// 
      /// Method <see cref="SplitCommandLine"/> can be used to split a command line back into
      /// and array of arguments.
      /// </summary>
      /// <param name="args">Command line arguments to escape and join.</param>
      /// <returns>The quoted and joined arguments.</returns>
      public static string JoinCommandLineSelective(params string[] args)
      {
         return JoinCommandLine(false, args);
      }

      private static string JoinCommandLine(bool quoteAll, params string[] args)
      {
         var result = new StringBuilder();
         var probeSpace = new Regex(@"\s");
         var probeQuote = new Regex("[\"\\\\]");
         var escaper = new Regex(@"([\\]*)(""|$)");
         for (var i = 0; (args != null) && (i < args.Length); ++i)
         {
            if (args[i] == null)
            {
               throw new ArgumentNullException("args[" + i.ToString(System.Globalization.CultureInfo.InvariantCulture) + "]");
            }
            var needsQuote = quoteAll || probeQuote.IsMatch(args[i]);
            if (probeSpace.IsMatch(args[i]))
            {
               needsQuote = true;
            }
            if (args[i] == string.Empty)
            {
               result.Append("\"\"");
            }
            else if (needsQuote)
            {
               result.Append('"');
               result.Append(escaper.Replace(args[i], m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Value == "\"" ? "\\\"": string.Empty)));
               result.Append('"');
            }
            else
            {
               result.Append(args[i]);
            }
            if (i + 1 < args.Length)
            {
               result.Append(' ');
            }
         }
         return result.ToString();
      }

      /// <summary>
      /// Parses a list of arguments from a command line as passed to a program.
      /// </summary>
      /// <param name="commandLine">Full command line to split into options and arguments</param>
      /// <param name="name">Name of the argument to return</param>
      /// <returns>Value for given argument name. If the argument hasn't been passed to the program,
      /// <c>null</c> is returned. If the argument is passed by itslef, without a value, a string
      /// of length 0 is returned. To ease parsing, also value into ["] are returned with quotes removed.
      /// </returns>
      public static string GetCommandLineArgument(string commandLine, string name)
      {
         var idx = commandLine.IndexOf(' ');
         var argLine = string.Empty;
         if (idx >= 0)
         {
            argLine = commandLine.Substring(idx + 1);
         }
         var args = new ArgumentList(argLine);
         return args[name].Unquote();
      }

      /// <summary>
      /// Parses a list of arguments from a command line as passed to a program.
      /// </summary>
      /// <param name="commandLine">Full command line to split into options and arguments</param>
      /// <param name="name">Name of the argument to return</param>
      /// <param name="value">Value for given argument name. If the argument hasn't been passed to the program,
      /// <c>null</c> is returned. If the argument is passed by itslef, without a value, a string
      /// of length 0 is returned. To ease parsing also value into ["] are returned with quotes removed.
      /// </param>
      /// <returns><c>true</c> if argument was found, otherwise <c>false</c></returns>
      public static bool TryGetCommandLineArgument(string commandLine, string name, out string value)
      {
         var idx = commandLine.IndexOf(' ');
         var argLine = string.Empty;
         if (idx >= 0)
         {
            argLine = commandLine.Substring(idx + 1);
         }
         var args = new ArgumentList(argLine);
         if (args.Contains(name))
         {
            value = args[name].Unquote();
            return true;
         }
         else
         {
            value = null;
            return false;
         }
      }

      /// <summary>
      /// Gets the value of a command line argument.
      /// </summary>
      /// <typeparam name="T0">Type of resulting value</typeparam>
      /// <param name="commandLine">Command line</param>
      /// <param name="name">Argument name</param>
      /// <param name="defaultValue">Value to return if the specified argument is missing.</param>
      /// <returns>Value of the specified argument. If the argument is missing <paramref name="defaultValue"/>
      /// is returned.</returns>
      public static T0 GetCommandLineArgument<T0>(string commandLine, string name, T0 defaultValue = default(T0))
      {
         if (TryGetCommandLineArgument(commandLine, name, out var strValue))
         {
            try
            {
               return (T0)Convert.ChangeType(strValue, typeof(T0));
            }
            catch (FormatException)
            {
               throw new Exception("Command line value for argument '" +
                                   typeof(T0).Name + "' doesn't match required type '" + name + ".");
            }
         }
         else
         {
            return defaultValue;
         }
      }

      /// <summary>
      /// Parses the arguments into a <see cref="Dictionary{TKey,TValue}"/>.
      /// </summary>
      /// <param name="commandLine">Command line</param>
      /// <returns>Command line arguments in a dictionary. Boolean parameters that don't have a value
      /// are contained in the dictionary and the corresponding value has an empty string.</returns>
      public static Dictionary<string, string> GetCommandLineArguments(string commandLine)
      {
         var dict = new Dictionary<string, string>();
         if (commandLine != null)
         {
            var parameters = commandLine.IndexOf(' ');
            if (parameters >= 0)
            {
               var args = new ArgumentList(commandLine.Substring(parameters + 1));
               foreach (var name in args.ArgumentNames)
               {
                  dict.Add(name, args[name].Unquote());
               }
            }
         }
         return dict;
      }

      #endregion

      #region P/Invoke

      /// <summary>
      /// Contains imported external Windows DLL functions related to command line processing.
      /// </summary>
      private static class NativeMethods
      {
         /// <summary>
         /// Splits a Unicode command line into an argument array.
         /// </summary>
         /// <param name="lpCmdLine">
         /// The command-line string. If non-NULL, the function returns
         /// an argv-style array of pointers to String values that
         /// represent the command-line arguments, including the executable name.
         /// </param>
         /// <param name="pNumArgs">
         /// A pointer to an int value that receives the number of
         /// array elements returned, similar to argc.
         /// </param>
         /// <returns>
         /// An array of argument strings. Note: The caller must use the Win32 LocalFree function to free the returned array in order to avoid memory leaks.
         /// </returns>
         [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
         public static extern IntPtr CommandLineToArgvW(
                                        [MarshalAs(UnmanagedType.LPWStr)]
string lpCmdLine,
                                        out int pNumArgs);

         /// <summary>
         /// The LocalFree function frees the specified local memory object and invalidates its handle.
         /// </summary>
         /// <param name="p">
         /// A handle to the local memory object. This handle is returned by either the LocalAlloc or LocalReAlloc function. It is not safe to free memory allocated with GlobalAlloc.
         /// </param>
         /// <returns>
         /// If the function succeeds, the return value is NULL.
         /// If the function fails, the return value is equal to a handle to the local memory object.
         /// To get extended error information, call GetLastError.
         /// </returns>
         [DllImport("kernel32.dll", SetLastError = true)]
         public static extern IntPtr LocalFree(IntPtr p);
      }

      #endregion
   }
}
