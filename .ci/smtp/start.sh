#!/usr/bin/env bash
# Prepares and starts the tests' SMTP server (Debian's exim4-daemon-light, as root) with .ci/smtp/exim4.conf:
# a self-signed EC certificate for localhost, trusted through the system store, and the folders the mail user writes.
set -euo pipefail
conf="$(cd "$(dirname "$0")" && pwd)/exim4.conf"
dir=/tmp/backend-smtp

if [[ -f $dir/exim.pid ]] && kill -0 "$(cat "$dir/exim.pid")" 2>/dev/null; then
  kill "$(cat "$dir/exim.pid")"; sleep 1
fi
mkdir -p "$dir/log" "$dir/spool"
if [[ ! -f $dir/localhost.crt ]]; then
  openssl req -x509 -newkey ec -pkeyopt ec_paramgen_curve:prime256v1 -nodes -days 3650 -subj /CN=localhost \
    -addext subjectAltName=DNS:localhost,IP:127.0.0.1 -keyout "$dir/localhost.key" -out "$dir/localhost.crt" 2>/dev/null
fi
trusted=/usr/local/share/ca-certificates/backend-smtp-localhost.crt
if ! cmp -s "$dir/localhost.crt" "$trusted"; then
  cp "$dir/localhost.crt" "$trusted"
  update-ca-certificates >/dev/null 2>&1
fi
: > "$dir/mailbox"
chown -R mail:mail "$dir"
chmod 0644 "$dir/mailbox"
exim4 -C "$conf" -bd -q1m
for _ in $(seq 50); do
  (exec 3<>/dev/tcp/127.0.0.1/2465) 2>/dev/null && exit 0
  sleep 0.2
done
echo "SMTP server did not start; see $dir/log" >&2
exit 1
