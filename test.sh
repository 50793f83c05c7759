#!/usr/bin/env bash
# Builds the front end and the workspace server stand-in, then runs the browser tests.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build src/Mosaik.FrontEnd.csproj -nologo -v q
dotnet build stubs/WorkspaceServer/WorkspaceServer.csproj -nologo -v q
node --test --test-concurrency=1 tests/
