using System;
using System.Reflection;

#region -- Version Info -----------------------
[assembly: AssemblyVersion("1.0.0.8")]
[assembly: AssemblyFileVersion("1.0.0.8")]
[assembly: AssemblyInformationalVersionAttribute("1.0.0.8" )]
#endregion
//--------------------------------------------
