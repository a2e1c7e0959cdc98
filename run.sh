#!/usr/bin/env bash
# The project's one entry point.
#   bash run.sh build                 build the site (src/bin) and the tests
#   bash run.sh test [-class NAME]    build, then run the tests (or one test class)
#   bash run.sh start [PORT]          build if needed, make the database if absent, serve src/ on 127.0.0.1:PORT (8080)
#                                     with the transcoder stand-in (stubs/Transcoder) beside it
#   bash run.sh serve ROOT PORT       serve a web root (used by start and by the tests' harness)
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
export MONO_IOMAP=all

build() {
    dotnet build "$here/src/TeldeRen.csproj" -v q -nologo
    dotnet build "$here/tests/Tests.csproj" -v q -nologo
    dotnet build "$here/stubs/Transcoder/Transcoder.csproj" -v q -nologo
}

# Makes ROOT/Data/TeldeRen.db from the schema when it is absent; the default storage lives in ROOT/Data/Storage.
database() {
    local root="$1"
    [ -f "$root/Data/TeldeRen.db" ] && return 0
    mkdir -p "$root/Data/Storage" "$root/Data/Logs" "$root/Data/Header" "$root/Data/Thumb"
    sed "s|@STORAGEPATH@|$root/Data/Storage/|g" "$root/Data/Schema.sql" | sqlite3 "$root/Data/TeldeRen.db"
}

serve() {
    local root port fport run
    root="$(cd "$1" && pwd)"; port="$2"; fport=$((port + 1))
    database "$root"
    run="$(mktemp -d)"
    mkdir -p "$run/tmp"; chmod 711 "$run"   # nginx workers (nobody) keep large request bodies in $run/tmp
    cat > "$run/nginx.conf" <<CONF
worker_processes 1;
daemon off;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 256; }
http {
    access_log off;
    client_body_temp_path $run/tmp; fastcgi_temp_path $run/tmp; proxy_temp_path $run/tmp; uwsgi_temp_path $run/tmp; scgi_temp_path $run/tmp;
    client_max_body_size 200m;
    server {
        listen 127.0.0.1:$port;
        root $root;
        location = / { return 302 /Default.aspx; }
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param HTTP_HOST \$host:\$server_port;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fport;
        }
    }
}
CONF
    fastcgi-mono-server4 --applications=/:"$root" --socket=tcp:127.0.0.1:$fport --printlog=false > "$run/fastcgi.log" 2>&1 &
    local fpid=$!
    nginx -c "$run/nginx.conf" -p "$run" &
    local npid=$!
    trap "kill $fpid $npid ${transcoder:-} 2>/dev/null; wait 2>/dev/null; rm -rf '$run'; exit 0" INT TERM EXIT
    echo "Serving $root at http://127.0.0.1:$port/ (Ctrl-C stops)"
    wait
}

case "${1:-}" in
    build) build ;;
    test)
        build
        shift
        status=0
        mono "$here/tests/bin/xunit.console.exe" "$here/tests/bin/Tests.dll" "$@" -parallel none -noshadow -xml "$here/tests/bin/results.xml" || status=$?
        python3 - "$here/tests/bin/results.xml" <<'PY' || status=1
import sys, xml.etree.ElementTree as ET
a = ET.parse(sys.argv[1]).getroot().find('assembly')
print('%s passed, %s failed' % (a.get('passed'), int(a.get('failed')) + int(a.get('errors', 0))))
PY
        exit $status ;;
    start)
        [ -f "$here/src/bin/TeldeRen.dll" ] && [ -f "$here/stubs/Transcoder/bin/Transcoder.exe" ] || build
        database "$here/src"
        mono "$here/stubs/Transcoder/bin/Transcoder.exe" "$here/src" &
        transcoder=$!
        serve "$here/src" "${2:-8080}" ;;
    serve) serve "$2" "$3" ;;
    *) sed -n '2,8p' "$0"; exit 2 ;;
esac
