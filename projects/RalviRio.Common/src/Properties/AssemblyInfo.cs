using System.Runtime.CompilerServices;

// The programs that share this library reach its internal types as they did when all was one assembly.
[assembly: InternalsVisibleTo("RalviRioServer")]
[assembly: InternalsVisibleTo("RalviRio")]
[assembly: InternalsVisibleTo("ZaldeLioConfig")]
[assembly: InternalsVisibleTo("RalviRioVss_x64")]
[assembly: InternalsVisibleTo("RalviRio.Tests")]
