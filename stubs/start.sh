# Stands in for Android and the rail operator's server: starts the rail API stand-in, then the app in the console host (stdin = touches).
set -euo pipefail
cd "$(dirname "$0")/.."

port=5080
export WELTATIX_API_URL="${WELTATIX_API_URL:-http://127.0.0.1:$port}"
export WELTATIX_DATA_DIR="${WELTATIX_DATA_DIR:-$PWD/.weltatix-data}"
export WELTATIX_LOCATION="${WELTATIX_LOCATION-53.4048,-2.9794}"
export WELTATIX_PERMISSIONS="${WELTATIX_PERMISSIONS:-granted}"
mkdir -p "$WELTATIX_DATA_DIR"
log="$WELTATIX_DATA_DIR/railapi.log"

if (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; then
  echo "Port $port is in use (another rail API stand-in?); stop it first." >&2
  exit 1
fi
for project in stubs/RailApi stubs/Host; do
  dotnet build "$project" -nologo >"$WELTATIX_DATA_DIR/build.log" 2>&1 || { cat "$WELTATIX_DATA_DIR/build.log" >&2; exit 1; }
done
dotnet run --no-build --project stubs/RailApi -- --urls "http://127.0.0.1:$port" >"$log" 2>&1 &
api=$!
stop() { kill $(pgrep -P $api) $api 2>/dev/null || true; }
trap stop EXIT

# Wait until the stand-in answers.
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do
  if ! kill -0 $api 2>/dev/null; then cat "$log" >&2; exit 1; fi
  sleep 0.2
done

dotnet run --no-build --project stubs/Host
