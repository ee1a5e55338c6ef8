using System.Reflection;
using System.Runtime.CompilerServices;

// G閚閞al Information
[assembly: AssemblyTitle("ZenteNo")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("QUATEVIA")]
[assembly: AssemblyProduct("ZenteNo")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]		

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//

[assembly: AssemblyVersion("1.0.*")]
