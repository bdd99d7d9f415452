using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("RalviRio.Tests")]
