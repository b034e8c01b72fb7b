using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("SOLNOTEC.UITile.DoorLockFeedback")]
[assembly: AssemblyDescription("UI User Tile for Door Lock with Sensor, PIN Entry and Color feedback")]
[assembly: AssemblyConfiguration("Release Candidate")]
[assembly: AssemblyCompany("Crestron")]
[assembly: AssemblyProduct("SOLNOTEC.UITile.DoorLockFeedback")]
[assembly: AssemblyCulture("")]
[assembly: Guid("d86ea072-c024-43e1-95e1-9eafc50d622d")]

[assembly: AssemblyVersion("0.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
