#!/bin/sh
# Starts the stand-ins of the maker's servers (stubs/Servers) in the background on localhost:44356, 44316 and 44364,
# with a self-signed certificate for localhost that this machine and Mono (cert-sync) trust. Run as root.
set -e
here=$(cd "$(dirname "$0")" && pwd)
state=$here/Servers/obj/standins
mkdir -p "$state"
if [ ! -f "$state/localhost.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -keyout "$state/localhost.key" -out "$state/localhost.crt" 2>/dev/null
fi
cp "$state/localhost.crt" /usr/local/share/ca-certificates/vidseg-localhost.crt
update-ca-certificates >/dev/null
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
dotnet build -nologo -v q -c Release -o "$state/bin" "$here/Servers/VidSeg.StandIns.csproj"
nohup dotnet "$state/bin/VidSeg.StandIns.dll" "$state/localhost.crt" "$state/localhost.key" > "$state/log.txt" 2>&1 &
for i in $(seq 1 60); do
    if curl -sk -o /dev/null https://localhost:44364/; then exit 0; fi
    sleep 1
done
cat "$state/log.txt"
exit 1
