#!/usr/bin/env bash
# Starts the stand-in board and update server (stubs/Server) on this machine, as root: a local
# certificate authority in Debian's trust store (Wine trusts it too), a certificate for the host
# names QuameRio uses, hosts-file entries that point those names here, and the server itself on
# port 443 in the background. Run again, it leaves a running server alone.
set -euo pipefail
cd "$(dirname "$0")/Server"
hosts="app.schoolboard.example district.schoolboard.example app.example"
mkdir -p run releases
if [ ! -f run/server.crt ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=QuameRio stand-in CA" -keyout run/ca.key -out run/ca.crt 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -subj "/CN=app.schoolboard.example" -keyout run/server.key -out run/server.csr 2>/dev/null
  printf "subjectAltName=DNS:%s,DNS:%s,DNS:%s\nextendedKeyUsage=serverAuth\n" $hosts > run/server.ext
  openssl x509 -req -in run/server.csr -CA run/ca.crt -CAkey run/ca.key -CAcreateserial -days 825 -extfile run/server.ext -out run/server.crt 2>/dev/null
fi
cp run/ca.crt /usr/local/share/ca-certificates/quamerio-stand-in.crt
update-ca-certificates >/dev/null 2>&1
grep -q " app.schoolboard.example" /etc/hosts || echo "127.0.0.1 $hosts" >> /etc/hosts
curl -fs -o /dev/null https://app.schoolboard.example/signin && exit 0
dotnet build -c Release -o run/bin >/dev/null
ASPNETCORE_Kestrel__Certificates__Default__Path=run/server.crt ASPNETCORE_Kestrel__Certificates__Default__KeyPath=run/server.key \
  nohup dotnet run/bin/QuameRio.Server.dll --urls https://localhost:443 > run/server.log 2>&1 &
for _ in $(seq 60); do curl -fs -o /dev/null https://app.schoolboard.example/signin && exit 0; sleep 1; done
cat run/server.log; exit 1
