// cysafen's version, which Version.sVer/dVer read from the file version: the program's version that
// DatabaseConnection.CheckMustUpdateDatabaseVersion compares with the database's Version row. The
// source came without its AssemblyInfo and the build generates none (GenerateAssemblyInfo false), so
// the file version read 0.0 and no database was ever upgraded; 1.0 is the SDK's default version.
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
