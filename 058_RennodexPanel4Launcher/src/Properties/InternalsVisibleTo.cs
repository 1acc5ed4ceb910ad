using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Rennodex.Tests.Net48")]
