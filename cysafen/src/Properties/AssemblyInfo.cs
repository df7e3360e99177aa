// cysafen's version, which Version.sVer/dVer read from the file version: the program's version that
// DatabaseConnection.CheckMustUpdateDatabaseVersion compares with the database's Version row. The
// source came without its AssemblyInfo and the build generates none (GenerateAssemblyInfo false).
// The code's versions are year.month-like and the side programs ask the database for at least 15.02
// (wip, ra, radata) and 23.05 (bc); 23.05 is the highest asked, so a database this build writes
// passes every check. sVer keeps the file version's first two parts as written, so "23.05" gives 23.05.
using System.Reflection;

[assembly: AssemblyVersion("23.05.0.0")]
[assembly: AssemblyFileVersion("23.05.0.0")]
