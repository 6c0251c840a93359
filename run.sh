#!/usr/bin/env bash
# Builds, tests and starts QuameRio's two programs (see README.md):
#   ./run.sh test         builds everything and runs all the tests
#   ./run.sh game         starts the game
#   ./run.sh tray [ARGS]  starts the stand-in servers, then QuameRio.exe [ARGS] under Wine
# Without a display, it runs itself under Xvfb.
set -euo pipefail
cd "$(dirname "$0")"
[ -n "${DISPLAY:-}" ] || exec xvfb-run -a -s "-screen 0 1280x1024x24" "$0" "$@"
rid=win-x64; [ "$(uname -m)" = aarch64 ] && rid=win-arm64
# .NET under Wine dies freeing JIT code from its write-xor-execute double mapping (as System.Text.Json
# frees its dynamic methods), so that mapping is off.
export WINEDEBUG=-all WINEDLLOVERRIDES="mshtml=" DOTNET_EnableWriteXorExecute=0

# One self-contained QuameRio.exe that extracts itself on start, as install and update copy it.
publish_tray() {
  dotnet publish Tray -c Release -r $rid --self-contained -p:PublishSingleFile=true -p:IncludeAllContentForSelfExtract=true -o publish >/dev/null
}

# A Wine prefix made once: Windows' UI fonts map to Liberation Sans, and crashes print instead of
# opening a dialog.
wine_prefix() {
  export WINEPREFIX=$1
  [ -f "$WINEPREFIX/system.reg" ] && return
  WINEDLLOVERRIDES="mscoree,mshtml=" wineboot -i >/dev/null 2>&1
  for font in "Segoe UI" "Microsoft Sans Serif" Arial; do
    wine reg add 'HKCU\Software\Wine\Fonts\Replacements' /v "$font" /d "Liberation Sans" /f >/dev/null 2>&1
  done
  wine reg add 'HKCU\Software\Wine\WineDbg' /v ShowCrashDialog /t REG_DWORD /d 0 /f >/dev/null 2>&1
  wineserver -w
}

case "${1:-}" in
  test)
    dotnet build QuameRio.slnx
    dotnet run --no-build --project tests/QuameRio.Game.Tests
    stubs/start.sh
    dotnet run --no-build --project tests/QuameRio.Updates.Tests
    publish_tray
    dotnet publish tests/QuameRio.Tests -c Release -r $rid --self-contained -o tests/QuameRio.Tests/bin/publish >/dev/null
    wine_prefix "$PWD/tests/QuameRio.Tests/bin/wine"
    QUAMERIO_EXE=$(winepath -w publish/QuameRio.exe) wine tests/QuameRio.Tests/bin/publish/QuameRio.Tests.exe
    ;;
  game)
    dotnet run --project Game
    ;;
  tray)
    stubs/start.sh
    publish_tray
    wine_prefix "${WINEPREFIX:-$HOME/.wine-quamerio}"
    shift
    # A Wine desktop of its own has a taskbar, so the tray icon, its menu and balloons show.
    wine explorer /desktop=QuameRio,1280x1000 publish/QuameRio.exe "$@"
    ;;
  *)
    sed -n '2,6p' "$0"
    exit 2
    ;;
esac
