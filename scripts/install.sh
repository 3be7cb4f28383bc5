#!/usr/bin/env bash
# Installs what the build and the tests need from Debian's packages (the .NET SDK is on the machine).
set -euo pipefail
packages="mono-devel xvfb xauth xdotool gcc libc6-dev cups printer-driver-cups-pdf"
if ! dpkg -s $packages >/dev/null 2>&1; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $packages
fi
