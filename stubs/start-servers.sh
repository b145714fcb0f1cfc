#!/bin/sh
# Starts the stand-ins of the maker's servers (stubs/Servers) in the background on localhost:44356, 44316 and 44364.
# Their certificate for localhost is made once a machine (in /etc/vidseg-standins) and trusted by the machine and by
# Mono (cert-sync). Returns at once when they already answer. Run as root.
set -e
answering() { curl -sk -o /dev/null https://localhost:44364/; }
if answering; then exit 0; fi
here=$(cd "$(dirname "$0")" && pwd)
certs=/etc/vidseg-standins
state=$here/Servers/obj/standins
mkdir -p "$certs" "$state"
if [ ! -f "$certs/localhost.crt" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 825 -subj "/CN=localhost" \
        -addext "subjectAltName=DNS:localhost,IP:127.0.0.1" -keyout "$certs/localhost.key" -out "$certs/localhost.crt" 2>/dev/null
    cp "$certs/localhost.crt" /usr/local/share/ca-certificates/vidseg-localhost.crt
    update-ca-certificates >/dev/null
    cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
fi
dotnet build -nologo -v q -c Release -o "$state/bin" "$here/Servers/VidSeg.StandIns.csproj"
nohup dotnet "$state/bin/VidSeg.StandIns.dll" "$certs/localhost.crt" "$certs/localhost.key" > "$state/log.txt" 2>&1 &
for i in $(seq 1 60); do
    if answering; then exit 0; fi
    sleep 1
done
cat "$state/log.txt"
exit 1
