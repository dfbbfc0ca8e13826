#!/usr/bin/env bash
# Builds everything and runs all tests; ends with "N passed, N failed".
cd "$(dirname "$0")"
export TEMP="$(mktemp -d)" MONO_REGISTRY_PATH="$(mktemp -d)"
source ./env.sh
dotnet build InstallerTools.sln > "$TEMP/build.log" 2>&1; built=$?
grep -E "error|Build succeeded|FAILED" "$TEMP/build.log"
dotnet test InstallerTools.sln --no-build 2>&1 | tee "$TEMP/test.log" | grep -vE "^\s*$"
passed=$(grep -oE "Passed: +[0-9]+" "$TEMP/test.log" | awk '{s+=$2} END {print s+0}')
failed=$(grep -oE "Failed: +[0-9]+" "$TEMP/test.log" | awk '{s+=$2} END {print s+0}')
echo "$passed passed, $failed failed"
[ "$built" -eq 0 ] && [ "$failed" -eq 0 ] && [ "$passed" -gt 0 ] && ! grep -qE "error [A-Z]+[0-9]+|Test Run Aborted" "$TEMP/test.log"
