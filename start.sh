#!/usr/bin/env bash
# Builds the front end and starts the workspace server stand-in; it prints the address to open.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/Mosaik.FrontEnd.csproj -nologo -v q
exec dotnet run --project stubs/WorkspaceServer -- "$@"
