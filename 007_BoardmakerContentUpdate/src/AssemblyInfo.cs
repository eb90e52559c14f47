using System.Runtime.CompilerServices;

// The tests reach the internal content-update lock.
[assembly: InternalsVisibleTo("Program.Tests")]
