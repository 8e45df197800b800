using System.Runtime.CompilerServices;

// The native program is the host: its part is played by the example and the tests.
[assembly: InternalsVisibleTo("Part002.Example")]
[assembly: InternalsVisibleTo("Part002.Tests")]
