using System.Reflection;

[assembly: AssemblyVersion(vdVersionInfo.Constants.Standard)]
[assembly: AssemblyFileVersion(vdVersionInfo.Constants.Standard)]
