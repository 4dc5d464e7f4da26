#!/usr/bin/env bash
# Builds SystemCore and the tests, and runs them under Mono.
set -e
cd "$(dirname "$0")"
dotnet test tests/SystemCore.Tests.csproj
