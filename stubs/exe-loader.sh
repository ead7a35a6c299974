#!/usr/bin/env bash
# Stand-in for Windows running an .exe: registers a binfmt_misc handler that hands every
# *.exe file (a managed .NET assembly here) to dotnet, so Process.Start runs it. Needs root.
set -euo pipefail
if [ ! -e /proc/sys/fs/binfmt_misc/register ]; then
    mount -t binfmt_misc binfmt_misc /proc/sys/fs/binfmt_misc
fi
if [ ! -e /proc/sys/fs/binfmt_misc/dotnet-exe ]; then
    echo ":dotnet-exe:E::exe::$(command -v dotnet):" > /proc/sys/fs/binfmt_misc/register
fi
