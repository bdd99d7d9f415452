using System.Runtime.CompilerServices;

// The configuration program shares the client's controls, localizer, message boxes and credential store; the tests
// reach the client's internal classes.
[assembly: InternalsVisibleTo("ZaldeLioConfig")]
[assembly: InternalsVisibleTo("RalviRio.Tests")]
