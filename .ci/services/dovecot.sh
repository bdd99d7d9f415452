#!/usr/bin/env bash
# IMAP and POP3 server for the tests: Debian's dovecot on localhost:143 (IMAP) and :110 (POP3) with one test account
# (user "rrtest", password "rrtest"), plaintext login allowed, STARTTLS/993 with the Debian snakeoil certificate,
# mail in a maildir under /var/tmp/rr-dovecot.
# Idempotent: installs only when missing, rewrites its own config, (re)starts dovecot.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
need=()
for p in dovecot-imapd dovecot-pop3d; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  apt-get update -qq
  apt-get install -y -qq "${need[@]}" >/dev/null
fi
# TLS uses Debian's self-signed snakeoil certificate (package ssl-cert, which dovecot-core pulls in)
[ -s /etc/ssl/certs/ssl-cert-snakeoil.pem ] || make-ssl-cert generate-default-snakeoil --force-overwrite
base=/var/tmp/rr-dovecot
mkdir -p "$base/mail"
chown -R "$(id -u dovecot)":"$(id -g dovecot)" "$base" 2>/dev/null || true
printf 'rrtest:{PLAIN}rrtest:%s:%s::%s/mail/%%u::\n' "$(id -u dovecot)" "$(id -g dovecot)" "$base" > "$base/passwd"
cat > /etc/dovecot/local.conf <<CONF
# written by .ci/services/dovecot.sh (test IMAP server)
protocols = imap pop3
pop3_uidl_format = %08Xu%08Xv
listen = 127.0.0.1
ssl = yes
ssl_cert = </etc/ssl/certs/ssl-cert-snakeoil.pem
ssl_key = </etc/ssl/private/ssl-cert-snakeoil.key
disable_plaintext_auth = no
auth_mechanisms = plain login
mail_location = maildir:~/Maildir
first_valid_uid = 0
passdb {
  driver = passwd-file
  args = scheme=PLAIN username_format=%u $base/passwd
}
userdb {
  driver = passwd-file
  args = username_format=%u $base/passwd
}
CONF
# the packaged auth includes (system users) are not wanted next to the test account
sed -i 's/^!include auth-system.conf.ext/#!include auth-system.conf.ext/' /etc/dovecot/conf.d/10-auth.conf
if doveadm reload >/dev/null 2>&1; then
  :
else
  dovecot
fi
for i in $(seq 1 50); do
  (exec 3<>/dev/tcp/127.0.0.1/143) 2>/dev/null && (exec 3<>/dev/tcp/127.0.0.1/110) 2>/dev/null && exit 0
  sleep 0.2
done
echo "dovecot did not start" >&2
exit 1
