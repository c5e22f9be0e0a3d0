#!/usr/bin/env bash
# Builds the solution and runs every test. Installs and starts what the tests need.
set -uo pipefail
cd "$(dirname "$0")/.."

dotnet test ChronoBackup.sln 2>&1 | tee /tmp/chrono-test.log
rc=${PIPESTATUS[0]}
passed=$(grep -oE 'Passed: +[0-9]+' /tmp/chrono-test.log | grep -oE '[0-9]+' | paste -sd+ | bc 2>/dev/null || echo 0)
failed=$(grep -oE 'Failed: +[0-9]+' /tmp/chrono-test.log | grep -oE '[0-9]+' | paste -sd+ | bc 2>/dev/null || echo 0)
echo "${passed:-0} passed, ${failed:-0} failed"
exit $rc
