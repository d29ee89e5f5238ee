using System.Runtime.CompilerServices;

// The tests load settings and licences afresh from files they write.
[assembly: InternalsVisibleTo("MidaRo.Tests")]
