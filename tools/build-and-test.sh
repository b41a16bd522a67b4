#!/usr/bin/env bash
# Installs what is missing (Debian packages, the Wine effect compiler), builds everything with the
# content, and runs the tests under Xvfb with OpenAL's null output.
set -euo pipefail
cd "$(dirname "$0")/.."
packages="xvfb xauth libgl1-mesa-dri libglx-mesa0 fontconfig fonts-dejavu-core wine64 wine"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    SUDO=""; [ "$(id -u)" -ne 0 ] && SUDO="sudo"
    $SUDO apt-get update -qq
    $SUDO env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends $missing
fi
export MGFXC_WINE_PATH="${MGFXC_WINE_PATH:-$HOME/.wine-mgfxc}"
bash tools/wine-fxc/setup.sh "$MGFXC_WINE_PATH"
dotnet build LastMinuteGame.sln
ALSOFT_DRIVERS=null xvfb-run -a -s "-screen 0 1920x1080x24" dotnet test LastMinuteGame.sln --no-build
