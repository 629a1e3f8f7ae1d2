#!/usr/bin/env bash
# Stand-in start: serves the example site (stubs/site) with fastcgi-mono-server4 behind nginx on
# 127.0.0.1 in place of IIS, opens the Internet Explorer stand-in (stubs/ExplorerHost) on its page
# and stops the servers when the stand-in exits.
set -e
cd "$(dirname "$0")/.."
NGINX_PORT=${NGINX_PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9001}

dotnet build -nodeReuse:false stubs/ExplorerHost/ExplorerHost.csproj
dotnet build -nodeReuse:false stubs/FrameworkInternals/FrameworkInternals.csproj
bash stubs/lowercase-gac.sh
mkdir -p stubs/site/bin
cp Sylavel.ViewStateAnalyzer.WebProfiler/bin/Debug/net48/Sylavel.ViewStateAnalyzer.WebProfiler.dll stubs/FrameworkInternals/bin/Debug/net48/FrameworkInternals.dll stubs/site/bin/

tmp=$(mktemp -d)
cat > "$tmp/nginx.conf" <<CONF
user $(id -un);
pid $tmp/nginx.pid;
events {}
http {
	access_log off;
	client_body_temp_path $tmp/body;
	fastcgi_temp_path $tmp/fastcgi;
	proxy_temp_path $tmp/proxy;
	uwsgi_temp_path $tmp/uwsgi;
	scgi_temp_path $tmp/scgi;
	server {
		listen 127.0.0.1:$NGINX_PORT;
		root $PWD/stubs/site;
		location / {
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO "";
			fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
		}
	}
}
CONF

fastcgi-mono-server4 /applications=/:"$PWD/stubs/site/" /socket=tcp:127.0.0.1:$FASTCGI_PORT > "$tmp/fastcgi.log" 2>&1 &
fastcgi=$!
trap 'nginx -p "$tmp/" -e "$tmp/error.log" -c "$tmp/nginx.conf" -s quit; kill $fastcgi; rm -rf "$tmp"' EXIT
nginx -p "$tmp/" -e "$tmp/error.log" -c "$tmp/nginx.conf"
for i in $(seq 60); do
	curl -sf -o /dev/null http://127.0.0.1:$NGINX_PORT/Default.aspx && break
	sleep 1
done

mono stubs/ExplorerHost/bin/Debug/net48/ExplorerHost.exe http://127.0.0.1:$NGINX_PORT/Default.aspx
