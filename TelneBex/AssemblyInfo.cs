using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;
using SR2Infos;
using NahimicSettingsInfos;
using SolroRix;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle(NahimicSettingsAssemblyInfos.g_sAssemblyProduct + " - " + ProductAssembliesInfos.g_sTheme)]
[assembly: AssemblyDescription(SR2AssemblyInfos.g_sAssemblyProduct + " - " + ProductAssembliesInfos.g_sTheme)]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany(SR2AssemblyInfos.g_sAssemblyCompany)]
[assembly: AssemblyProduct(SR2AssemblyInfos.g_sAssemblyProduct)]
[assembly: AssemblyCopyright(SR2AssemblyInfos.g_sAssemblyCopyright)]
[assembly: AssemblyTrademark(SR2AssemblyInfos.g_sAssemblyTrademark)]
[assembly: AssemblyCulture("")]
[assembly: NeutralResourcesLanguage("en")]
[assembly: InternalsVisibleTo("Tests")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("E71C6DED-1BF3-4046-B196-763BE8393770")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion(NahimicSettingsAssemblyInfos.g_sAssemblyVersion)]
[assembly: AssemblyFileVersion(SR2AssemblyInfos.g_sAssemblyFileVersion)]
