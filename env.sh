# Environment for runs and tests under Mono (sourced by ./run and ./test.sh).
root="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export TEMP="${TEMP:-$root/.run/temp}"
export MONO_IOMAP=all                      # paths written with backslashes
export MONO_TRACE_LISTENER=Console.Out     # Trace output on the console
export MONO_REGISTRY_PATH="${MONO_REGISTRY_PATH:-$root/.run/registry}"   # Mono's emulated HKLM
export PATH="$root/bin/stubs:$PATH"        # stand-ins for the Windows programs the code starts
mkdir -p "$TEMP" "$MONO_REGISTRY_PATH"
if [ -z "${DISPLAY:-}" ]; then             # a window needs an X display: start a virtual one
  export DISPLAY=:97
  pid=$(tr -d ' ' 2>/dev/null < /tmp/.X97-lock)
  if ! grep -qs "^State:.*[RSD]" "/proc/${pid:-none}/status"; then   # none running: a lock or socket left by a dead one is stale
    Xvfb :97 -screen 0 1024x768x24 >/dev/null 2>&1 &
    for _ in $(seq 50); do [ "$(tr -d ' ' 2>/dev/null < /tmp/.X97-lock)" = "$!" ] && break; sleep 0.1; done
    sleep 0.5
  fi
fi
