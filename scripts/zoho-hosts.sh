#!/bin/bash
# Makes the Zoho host names reach the Zoho stand-in (stubs/Zoho) on 127.0.0.1:443. Run as root; idempotent.
# - /etc/hosts: the hosts of the Zoho API Configuration page's default URLs -> 127.0.0.1
# - .run/zoho/: a local CA (ca.pem/ca.key) and a server certificate for those names (cert.pem/key.pem)
# - the CA is trusted system-wide (update-ca-certificates; its Mono hook syncs Mono's store too). Each
#   CA gets a name of its own: Mono's store keeps a certificate per name, so a new CA under an old
#   name would not be trusted there.
set -euo pipefail
HOSTS="accounts.zoho.com people.zoho.com"
ROOT="$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)"
DIR="$ROOT/.run/zoho"
mkdir -p "$DIR"

for h in $HOSTS; do
  grep -qE "^[[:space:]]*127\.0\.0\.1[[:space:]].*\b${h//./\\.}\b" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done

if [ ! -s "$DIR/ca.pem" ] || [ ! -s "$DIR/ca.key" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout "$DIR/ca.key" -out "$DIR/ca.pem" \
    -subj "/CN=Local Zoho stand-in CA $(date +%s)" \
    -addext "basicConstraints=critical,CA:TRUE" -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  rm -f "$DIR/cert.pem"
fi

SAN="$(printf 'DNS:%s,' $HOSTS)"; SAN="${SAN%,}"
if [ ! -s "$DIR/cert.pem" ] || [ ! -s "$DIR/key.pem" ] \
   || ! openssl x509 -in "$DIR/cert.pem" -noout -ext subjectAltName 2>/dev/null | grep -q "${SAN//,/, }" \
   || ! openssl verify -CAfile "$DIR/ca.pem" "$DIR/cert.pem" >/dev/null 2>&1; then
  openssl req -newkey rsa:2048 -nodes -sha256 -keyout "$DIR/key.pem" -out "$DIR/cert.csr" -subj "/CN=accounts.zoho.com" 2>/dev/null
  printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment\nextendedKeyUsage=serverAuth\n' "$SAN" > "$DIR/cert.ext"
  openssl x509 -req -in "$DIR/cert.csr" -CA "$DIR/ca.pem" -CAkey "$DIR/ca.key" -CAcreateserial -days 825 -sha256 \
    -extfile "$DIR/cert.ext" -out "$DIR/cert.pem" 2>/dev/null
  rm -f "$DIR/cert.csr" "$DIR/cert.ext"
fi
chmod 600 "$DIR/ca.key" "$DIR/key.pem"

TRUSTED=/usr/local/share/ca-certificates/zoho-standin-ca.crt
if ! cmp -s "$DIR/ca.pem" "$TRUSTED"; then
  cp "$DIR/ca.pem" "$TRUSTED"
  update-ca-certificates >/dev/null 2>&1
fi
