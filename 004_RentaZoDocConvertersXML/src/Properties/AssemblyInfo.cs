using System.Runtime.CompilerServices;

// The tests reach the internal members of the configuration (sample reading, checks, summaries).
[assembly: InternalsVisibleTo("Tests")]
