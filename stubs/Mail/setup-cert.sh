#!/usr/bin/env bash
# Part of the mail server stand-in (stubs/Mail): makes the TLS certificate it serves, once per machine
# and user, and makes Mono trust it, so that System.Net.Mail's STARTTLS sees no SSL policy error.
#   - a local CA (name-constrained to "localhost") signs a server certificate for "localhost";
#   - the CA's private key is deleted right after signing, so nothing else can be signed with it;
#   - the CA goes into Mono's user trust store (`cert-sync --user`, package ca-certificates-mono).
# Files: $MAIL_STUB_DIR (default ~/.local/share/fenmenex-mail): ca.pem, server.pfx (no password).
# Needs: openssl, cert-sync. Prints the server.pfx path. Safe to run again: it reuses what it made.
set -euo pipefail
DIR="${MAIL_STUB_DIR:-${XDG_DATA_HOME:-$HOME/.local/share}/fenmenex-mail}"
mkdir -p "$DIR"
chmod 700 "$DIR"
cd "$DIR"
exec 9>.lock
flock 9   # one setup at a time (tests and MailServer.exe may start together)

if [ ! -f server.pfx ] || [ ! -f ca.pem ] || ! openssl x509 -in server.pem -noout -checkend 86400 >/dev/null 2>&1; then
  rm -f ca.pem ca.key server.pem server.key server.csr server.pfx ca.srl
  cat > ca.cnf <<'EOF'
[req]
distinguished_name = dn
prompt = no
x509_extensions = ext
[dn]
CN = FenmeNex local mail test CA
[ext]
basicConstraints = critical, CA:TRUE, pathlen:0
keyUsage = critical, keyCertSign, cRLSign
nameConstraints = critical, permitted;DNS:localhost
subjectKeyIdentifier = hash
EOF
  cat > server.cnf <<'EOF'
basicConstraints = critical, CA:FALSE
keyUsage = critical, digitalSignature, keyEncipherment
extendedKeyUsage = serverAuth
subjectAltName = DNS:localhost
authorityKeyIdentifier = keyid
EOF
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -sha256 -config ca.cnf -keyout ca.key -out ca.pem 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -sha256 -subj "/CN=localhost" -keyout server.key -out server.csr 2>/dev/null
  openssl x509 -req -in server.csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 3650 -sha256 \
    -extfile server.cnf -out server.pem 2>/dev/null
  rm -f ca.key ca.srl server.csr ca.cnf server.cnf
  # PBE-SHA1-3DES with a SHA-1 MAC: the PKCS#12 form Mono (BoringSSL) reads; OpenSSL 3 defaults to AES.
  openssl pkcs12 -export -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -inkey server.key -in server.pem -certfile ca.pem -out server.pfx
  chmod 600 server.key server.pfx
fi

# Mono's user trust store: ~/.config/.mono/new-certs/Trust (what its TLS checks) and certs/Trust.
HASH=$(openssl x509 -in ca.pem -noout -subject_hash)
if ! cmp -s <(openssl x509 -in ca.pem -outform DER) \
            <(openssl x509 -in "$HOME/.config/.mono/new-certs/Trust/$HASH.0" -outform DER 2>/dev/null); then
  cert-sync --quiet --user ca.pem >/dev/null
fi
echo "$DIR/server.pfx"
