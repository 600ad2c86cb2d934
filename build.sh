#!/usr/bin/env bash
# Builds every part and runs the tests under Mono on the stand-in device (stubs/device).
#   bash build.sh test    build, then run all tests (fails when any fails)
#   bash build.sh start   build, then start the program on the stand-in device
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD

install_prerequisites() {
  if ! command -v mono >/dev/null || ! command -v mcs >/dev/null || ! command -v gcc >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-runtime mono-devel gcc >/dev/null
  fi
}

build() {
  dotnet build JalteTo.slnx -nologo -v:q
}

run_tests() {
  local nuget
  nuget=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')
  local log=/tmp/xunit-run.log status=0
  # a hung test ends the run after 15 minutes instead of holding CI
  PRIVATE_HOME=1 timeout 900 stubs/device/run.sh mono "$nuget/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    "$ROOT/tests/bin/Debug/net48/Tests.dll" -noappdomain -parallel none 2>&1 | tee "$log" || status=$?
  # the plain closing line: N passed, N failed
  awk '/Total:/ { gsub(",", ""); t=$3; e=$5; f=$7; s=$9; printf "tests: %d passed, %d failed, %d skipped\n", t-e-f-s, e+f, s }' "$log"
  return $status
}

case "${1:-test}" in
  test) install_prerequisites; bash stubs/device/setup.sh; build; run_tests ;;
  start) install_prerequisites; bash stubs/device/setup.sh; build
    exec stubs/device/run.sh mono SimplePackingPrinter/bin/Debug/net48/SimplePackingPrinter.exe ;;
  *) echo "usage: bash build.sh test|start" >&2; exit 2 ;;
esac
