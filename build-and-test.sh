#!/usr/bin/env bash
# Builds the solution with the .NET SDK and runs the tests under Mono with xunit.runner.console 2.9.3.
# Installs Debian's mono-complete first when mono is missing. Prints "N passed, N failed"; exits non-zero on any failure.
set -euo pipefail
cd "$(dirname "$0")"
if ! command -v mono >/dev/null; then
    apt-get update && DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete
fi
dotnet build MTUSDK.slnx -nologo -v q
packages=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
set +e
mono "$packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/MTUSDK.Tests/bin/Debug/net48/MTUSDK.Tests.dll -noshadow | tee TestResults.log
status=${PIPESTATUS[0]}
set -e
read -r total errors failed skipped < <(grep -oE 'Total: [0-9]+, Errors: [0-9]+, Failed: [0-9]+, Skipped: [0-9]+' TestResults.log | tail -1 | grep -oE '[0-9]+' | xargs)
echo "$((total - errors - failed - skipped)) passed, $((failed + errors)) failed, $skipped skipped"
[ "$status" -eq 0 ] && [ "$total" -gt 0 ]
