#!/usr/bin/env bash
# bash run.sh start | test: installs what is missing, builds, starts the audio site stand-in
# (stubs/site) and reaches it through http_proxy; then starts the program, or runs the tests
# (under a new Xvfb display when there is none).
set -euo pipefail
cd "$(dirname "$0")"
port=${FEED_SITE_PORT:-8631}

if [ ! -e /usr/lib/mono/4.5/System.Windows.Forms.dll ] || ! command -v Xvfb >/dev/null || ! command -v gcc >/dev/null; then
    apt-get update -qq
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq mono-devel libmono-system-windows-forms4.0-cil fonts-droid-fallback xvfb gcc >/dev/null
fi
dotnet build tests -nologo -v q

python3 stubs/site/server.py "$port" &
pids=$!
trap 'kill $pids' EXIT
if [ "${1:-start}" = test ] && [ -z "${DISPLAY:-}" ]; then
    display=$(mktemp)
    Xvfb -displayfd 3 -screen 0 1280x1024x24 -nolisten tcp 3>"$display" 2>/dev/null &
    pids="$pids $!"
    until [ -s "$display" ]; do sleep 0.1; done
    export DISPLAY=:$(cat "$display")
fi
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.1; done
export http_proxy=http://127.0.0.1:$port

case "${1:-start}" in
    start) mono src/bin/Debug/net48/FeedDownloader.exe ;;
    test)
        mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
            tests/bin/Debug/net48/FeedDownloader.Tests.dll -noshadow ;;
esac
