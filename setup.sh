#!/usr/bin/env bash
# Installs what a fresh Debian machine lacks to build, test and run Cubicity (x86-64 and Arm64).
set -euo pipefail
SUDO=""
if [ "$(id -u)" != 0 ]; then SUDO=sudo; fi
export DEBIAN_FRONTEND=noninteractive
$SUDO apt-get update
$SUDO apt-get install -y --no-install-recommends \
    xvfb xauth xdotool matchbox-window-manager libsdl2-2.0-0 libopenal-dev libgl1-mesa-dri libfreeimage-dev ffmpeg fonts-dejavu-core
# The MonoGame content tool calls ffmpeg and ffprobe under these names.
$SUDO ln -sf "$(command -v ffmpeg)" /usr/local/bin/mgcb-ffmpeg
$SUDO ln -sf "$(command -v ffprobe)" /usr/local/bin/mgcb-ffprobe
cd "$(dirname "$0")"
dotnet tool restore
