#!/usr/bin/env bash
# Runs the Windows installer (Installer/) with Mono under Xvfb on a folder that stands for a Windows
# machine with the phone system installed: its "C:/Program Files" lies in the folder, the phone
# system's library (the stand-in from stubs/Tcx) is in its install folder, Windows service control
# is the stubs/bin/sc stand-in (state in <machine>/services) and the registry is Mono's own, kept
# in <machine>/registry.
# Usage: run-installer.sh <machine folder> [ACTION=INSTALL|ACTION=UNINSTALL] [TENANTNAME=...]
set -euo pipefail
repo="$(cd "$(dirname "$0")/../.." && pwd)"
machine="$(mkdir -p "$1" && cd "$1" && pwd)"; shift
relay="C:/Program Files/LanvoLix/3CX LanvoLix Relay"
cd "$machine"
mkdir -p "$relay" "C:/Program Files/3CX Phone System/bin"
tcx="$repo/stubs/Tcx/bin/${CONFIGURATION:-Debug}/net10.0/3cxpscomcpp2.dll"
[ -f "$tcx" ] || dotnet build "$repo/stubs/Tcx/3cxpscomcpp2.csproj" -c "${CONFIGURATION:-Debug}" -nologo -v q >/dev/null
cp "$tcx" "C:/Program Files/3CX Phone System/bin/"
# The installer's own backslash paths name the relay's folder on this system.
ln -sfn "$relay" 'C:\Program Files\LanvoLix\3CX LanvoLix Relay'
ln -sfn "$relay" 'C:\Program Files\LanvoLix\3CX LanvoLix Relay\'
PATH="$repo/stubs/bin:$PATH" SC_STUB_DIR="$machine/services" HOME="$machine" MONO_REGISTRY_PATH="$machine/registry" \
  xvfb-run -a mono "$repo/Installer/bin/${CONFIGURATION:-Debug}/net48/RelayServicesInstaller.exe" "$@"
