// Stand-in for Caliburn.Micro: assembly attributes; views name this namespace as
// xmlns:cal="http://www.caliburnproject.org".
using System.Reflection;
using System.Windows.Markup;

[assembly: AssemblyTitle("Caliburn.Micro")]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro")]
