#!/usr/bin/env bash
# Starts PostgreSQL and the SQL Server stand-in, builds the example and runs it under Mono.
set -euo pipefail
cd "$(dirname "$0")/.."
export MONO_IOMAP=all  # Mono maps the Windows paths (backslashes) the library builds
scripts/start-services.sh
dotnet build example -v q -nologo
mono example/bin/Debug/net48/Example.exe
