#!/bin/bash
# Builds the Wine prefix MonoGame's EffectProcessor uses to compile .fx files on Linux (x86-64):
# a 64-bit prefix holding a stand-in dotnet.exe host, c:\fxccs.dll and d3dcompiler_47.dll.
# Usage: tools/wine-fxc/setup.sh [prefix]   (default: $MGFXC_WINE_PATH, else $HOME/.wine-mgfxc)
# Then:  export MGFXC_WINE_PATH=<prefix>
set -euo pipefail

HERE="$(cd "$(dirname "$0")" && pwd)"
PREFIX="${1:-${MGFXC_WINE_PATH:-$HOME/.wine-mgfxc}}"
mkdir -p "$PREFIX"
PREFIX="$(cd "$PREFIX" && pwd)"

if ! command -v winepath >/dev/null || ! { command -v wine64 >/dev/null || command -v wine >/dev/null; }; then
    SUDO=""; [ "$(id -u)" -ne 0 ] && SUDO="sudo"
    $SUDO apt-get update
    $SUDO DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends wine64 wine
fi
WINE="$(command -v wine64 || command -v wine)"
export WINEPREFIX="$PREFIX" WINEARCH=win64 WINEDEBUG=-all WINEDLLOVERRIDES="mscoree=;mshtml="

if [ ! -f "$PREFIX/.mgfxc-complete" ]; then
    wineboot --init
    wineserver -w

    # Stand-in dotnet.exe (self-contained) and fxccs.dll (+ d3dcompiler_47.dll from its PackageDownload).
    # -p:PublishDir is used because -o into a folder named "dotnet" fails with MSB1009.
    OUT="$(mktemp -d)"
    dotnet publish "$HERE/launcher/dotnet.csproj" -c Release -p:PublishDir="$OUT/dotnet/" -nologo -v q
    dotnet publish "$HERE/fxccs/fxccs.csproj" -c Release -p:PublishDir="$OUT/fxccs/" -nologo -v q

    mkdir -p "$PREFIX/drive_c/Program Files/dotnet"
    cp -r "$OUT/dotnet/." "$PREFIX/drive_c/Program Files/dotnet/"
    cp "$OUT/fxccs/fxccs.dll" "$PREFIX/drive_c/fxccs.dll"
    cp "$OUT/fxccs/d3dcompiler_47.dll" "$PREFIX/drive_c/windows/system32/d3dcompiler_47.dll"
    rm -rf "$OUT"

    "$WINE" reg add 'HKLM\System\CurrentControlSet\Control\Session Manager\Environment' \
        /v PATH /t REG_EXPAND_SZ /f /d '%SystemRoot%\system32;%SystemRoot%;C:\Program Files\dotnet'
    wineserver -w
    touch "$PREFIX/.mgfxc-complete"
fi

echo "export MGFXC_WINE_PATH=$PREFIX"
