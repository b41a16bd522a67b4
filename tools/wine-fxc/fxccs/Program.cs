/*
 * fxccs: compiles one HLSL entry point to DX9 bytecode with D3DCompile, as MonoGame's effect
 * processor asks for it under Wine:
 *   dotnet c:\fxccs.dll <input> <function> <profile> <flags> <displayPath...> <output>
 * The display path is unquoted and may hold spaces, so the output is the last argument.
 * Errors go to standard output and the exit code is non-zero.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

unsafe
{
    string output = args[^1];
    string displayPath = string.Join(" ", args[4..^1]);
    byte[] source = File.ReadAllBytes(args[0]);

    IntPtr code, errors;
    int hr;
    fixed (byte* src = source)
        hr = D3DCompile(src, (nuint)source.Length, displayPath, IntPtr.Zero, (IntPtr)1 /* standard file include */,
                        args[1], args[2], uint.Parse(args[3]), 0, out code, out errors);

    if (errors != IntPtr.Zero)
        Console.WriteLine(Marshal.PtrToStringAnsi(BlobPointer(errors), (int)BlobSize(errors)).TrimEnd('\0'));
    if (hr < 0)
        return 1;

    File.WriteAllBytes(output, new ReadOnlySpan<byte>((void*)BlobPointer(code), (int)BlobSize(code)).ToArray());
    return 0;

    // ID3DBlob vtable: QueryInterface, AddRef, Release, GetBufferPointer, GetBufferSize.
    static IntPtr BlobPointer(IntPtr blob) => ((delegate* unmanaged[Stdcall]<IntPtr, IntPtr>)(*(void***)blob)[3])(blob);
    static nuint BlobSize(IntPtr blob) => ((delegate* unmanaged[Stdcall]<IntPtr, nuint>)(*(void***)blob)[4])(blob);

    [DllImport("d3dcompiler_47.dll", CharSet = CharSet.Ansi)]
    static extern int D3DCompile(byte* srcData, nuint srcDataSize, string sourceName, IntPtr defines, IntPtr include,
                                 string entryPoint, string target, uint flags1, uint flags2, out IntPtr code, out IntPtr errors);
}
