#!/usr/bin/env bash
# Builds every part into bin/ and runs all tests under Mono (X display from Xvfb when none is set).
set -uo pipefail
cd "$(dirname "$0")"
dotnet build Symenia.slnx -nologo -v q || exit 1
export MONO_IOMAP=all
# The tests' device: a fresh device-state folder for each run.
export DEVICE_STATE_DIR=$(mktemp -d)
if [ -z "${DISPLAY:-}" ]; then
  Xvfb :97 -screen 0 800x600x24 >/dev/null 2>&1 &
  xvfb=$!
  trap 'kill $xvfb 2>/dev/null' EXIT
  export DISPLAY=:97
  sleep 1
fi
runner=~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
passed=0; failed=0; status=0
# No test AppDomain: Mono can deadlock unloading one while a timer of the app's is being rescheduled.
run() {
  out=$(mono "$runner" "$@" -noshadow -noappdomain 2>&1) || status=1
  echo "$out"
  summary=$(echo "$out" | grep -E 'Total: [0-9]+' | tail -1)
  [ -n "$summary" ] || { status=1; return; }
  total=$(echo "$summary" | sed -E 's/.*Total: ([0-9]+).*/\1/')
  errors=$(echo "$summary" | sed -E 's/.*Errors: ([0-9]+).*/\1/')
  fails=$(echo "$summary" | sed -E 's/.*Failed: ([0-9]+).*/\1/')
  skipped=$(echo "$summary" | sed -E 's/.*Skipped: ([0-9]+).*/\1/')
  passed=$((passed + total - fails - skipped - errors)); failed=$((failed + fails + errors))
}
for dll in tests/*/bin/Debug/*.Tests.dll; do
  case "$dll" in
    # The app runs once per process: each class of app tests gets a process of its own.
    */App.Tests.dll) for class in $(sed -n 's/^ *public class \([A-Za-z]*Tests\)\b.*/\1/p' tests/App.Tests/*.cs); do
                       run "$dll" -class "App.Tests.$class"
                     done ;;
    *) run "$dll" ;;
  esac
done
echo "$passed passed, $failed failed"
[ "$failed" -eq 0 ] && exit $status || exit 1
