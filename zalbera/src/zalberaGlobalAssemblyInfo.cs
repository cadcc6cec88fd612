using System.Reflection;

[assembly: AssemblyVersion("4.4.1.27")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Zalbera.Tests")]
