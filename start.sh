#!/usr/bin/env bash
# Builds the front end and starts the workspace server stand-in; it prints the address to open.
# With --desktop first, it prints the desktop app's address (the page in the desktop shell stand-in) instead.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/Mosaik.FrontEnd.csproj -nologo -v q
if [ "${1:-}" = "--desktop" ]; then shift; set -- --Desktop true "$@"; fi
exec dotnet run --project stubs/WorkspaceServer -- "$@"
