using System.Reflection;

[assembly: AssemblyVersion("4.4.1.27")]
