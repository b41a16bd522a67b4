/*
 * Stand-in for the Windows dotnet.exe host: "dotnet app.dll args..." runs app.dll's entry point
 * inside this self-contained runtime and exits with its exit code.
 */
using System;

return AppDomain.CurrentDomain.ExecuteAssembly(args[0], args[1..]);
