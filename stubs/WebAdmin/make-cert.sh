#!/usr/bin/env bash
# Stand-in set-up for HTTPS on this machine: makes a self-signed certificate for localhost, once,
# and trusts it the way Mono trusts certificates: added to the system store, then synced into
# Mono's store. Each certificate has a subject of its own, as Mono keeps one per subject. Mono
# checks the name in the URL against the certificate's host names, so the web stand-ins are
# addressed as localhost. Run as root.
set -e
cd "$(dirname "$0")"
if [ ! -f cert.pem ]; then
	openssl req -x509 -newkey rsa:2048 -nodes -keyout key.pem -out cert.pem -days 3650 -subj "/CN=localhost/OU=stand-in $(date +%s%N)" \
		-addext "subjectAltName=DNS:localhost,IP:127.0.0.1" 2>/dev/null
fi
# Named by fingerprint, so the certificates of several clones on one machine stay trusted side by side.
cp cert.pem /usr/local/share/ca-certificates/backend-stand-in-$(openssl x509 -in cert.pem -noout -fingerprint -sha1 | tr -dc 0-9A-F | head -c 16).crt
update-ca-certificates >/dev/null 2>&1
cert-sync --quiet /etc/ssl/certs/ca-certificates.crt
