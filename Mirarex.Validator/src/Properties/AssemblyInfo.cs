using System.Reflection;

[assembly: AssemblyVersion(_Internal.Version)]
