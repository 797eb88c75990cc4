#!/usr/bin/env bash
# Starts the example site: installs its Debian packages if missing, builds, lays out the site and serves it with
# fastcgi-mono-server4 behind nginx on 127.0.0.1:$PORT (default 8080). Ctrl-C stops both servers.
set -euo pipefail
site="$(cd "$(dirname "$0")" && pwd)"
port="${PORT:-8080}"
packages="mono-complete libgdiplus fonts-freefont-ttf nginx-light mono-fastcgi-server4"
missing=$(for p in $packages; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    sudo=$([ "$(id -u)" = 0 ] || echo sudo)
    $sudo apt-get update
    DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y $missing
fi

# the host and the plugin (built into Plugins/Misc.PDF/)
dotnet build "$site/Example.csproj" -nologo -v q
# nopCommerce shadow-copies the plugins' assemblies so that the site references them: here, into bin/. Two assemblies
# of the PDFsharp and ZXing packages, that nothing uses, cannot load here (BouncyCastle, WPF missing): they are left out
cp "$site"/Plugins/Misc.PDF/*.dll "$site/bin/"
rm -f "$site/bin/PdfSharp.Snippets.dll" "$site/bin/zxing.presentation.dll"
mkdir -p "$site/App_Data/Pdf" "$site/content/images/thumbs"
cp /usr/share/fonts/truetype/freefont/FreeSerif.ttf "$site/App_Data/Pdf/"

run=$(mktemp -d)
chmod 755 "$run"
cat > "$run/nginx.conf" <<EOF
daemon off;
worker_processes 1;
pid $run/nginx.pid;
events { worker_connections 64; }
http {
    access_log $run/access.log;
    client_body_temp_path $run/body;
    fastcgi_temp_path $run/fastcgi;
    proxy_temp_path $run/proxy;
    scgi_temp_path $run/scgi;
    uwsgi_temp_path $run/uwsgi;
    client_max_body_size 8m;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_param PATH_INFO "";
            fastcgi_pass unix:$run/mono.sock;
        }
    }
}
EOF

pids=""
stop() { [ -z "$pids" ] || kill $pids 2>/dev/null || true; wait || true; rm -rf "$run"; }
trap stop EXIT
trap 'exit 0' INT TERM
# the socket's permissions (666: nginx's workers may run as another user) go where a URI's user info goes
fastcgi-mono-server4 /applications=/:"$site/" /socket="unix://666@localhost$run/mono.sock" /logfile="$run/mono.log" &
pids="$!"
for _ in $(seq 100); do [ -S "$run/mono.sock" ] && break; sleep 0.1; done
nginx -p "$run" -c "$run/nginx.conf" -e "$run/error.log" &
pids="$pids $!"
echo "The shop's admin: http://127.0.0.1:$port/  (Ctrl-C stops the servers)"
wait -n   # until Ctrl-C, or until one of the servers stops: then the other is stopped too
