using System.Reflection;

// BraverenApplication names the per-user and shared data folders after these two.
[assembly: AssemblyCompany("Cyrofen")]
[assembly: AssemblyProduct("Highlight Reel")]
