using System.Runtime.CompilerServices;

// The firmware reader, writer and origin detector implement the internal interfaces of this
// assembly; the install manager creates them, the tests run them over the stand-in ECU.
[assembly: InternalsVisibleTo("MidaRo.Business")]
[assembly: InternalsVisibleTo("MidaRo.Tests")]
