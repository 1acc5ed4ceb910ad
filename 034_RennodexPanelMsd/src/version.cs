using System.Reflection;
[assembly: AssemblyVersion("1.0.2602.1901")]
