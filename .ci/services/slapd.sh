#!/usr/bin/env bash
# LDAP directory for the directory services tests: Debian's slapd on ldap://127.0.0.1:389 with the suffix
# dc=ralvirio,dc=test, the account cn=admin,dc=ralvirio,dc=test (password "rrldap") and two users under
# ou=people (uid alice and bob, each with cn and mail).
# Idempotent: installs only when missing (debconf preseeded, no input), (re)starts slapd, adds what is missing.
set -euo pipefail
export DEBIAN_FRONTEND=noninteractive
base=dc=ralvirio,dc=test admin=cn=admin,dc=ralvirio,dc=test pw=rrldap
need=()
for p in slapd ldap-utils; do
  dpkg -s "$p" >/dev/null 2>&1 || need+=("$p")
done
if [ ${#need[@]} -gt 0 ]; then
  # debconf's database is locked while another install runs: wait for it as apt waits for its lock
  for i in $(seq 1 120); do debconf-set-selections <<SEL 2>/dev/null && break; sleep 5; done
slapd slapd/no_configuration boolean false
slapd slapd/domain string ralvirio.test
slapd shared/organization string RalviRio
slapd slapd/password1 password $pw
slapd slapd/password2 password $pw
slapd slapd/purge_database boolean true
slapd slapd/move_old_database boolean true
SEL
  apt-get -o DPkg::Lock::Timeout=600 update -qq
  apt-get -o DPkg::Lock::Timeout=600 install -y -qq "${need[@]}" >/dev/null
fi
up() { ldapsearch -x -H ldap://127.0.0.1:389 -b "" -s base namingContexts >/dev/null 2>&1; }
if ! up; then
  install -d -o openldap -g openldap /run/slapd
  slapd -h "ldap://127.0.0.1:389/ ldapi:///" -u openldap -g openldap -F /etc/ldap/slapd.d
  for i in $(seq 1 50); do up && break; sleep 0.2; done
  up || { echo "slapd did not start" >&2; exit 1; }
fi
add() { ldapadd -x -H ldap://127.0.0.1:389 -D "$admin" -w "$pw" -c >/dev/null 2>&1 || true; }
ldapsearch -x -H ldap://127.0.0.1:389 -b "ou=people,$base" -s base >/dev/null 2>&1 || add <<LDIF
dn: ou=people,$base
objectClass: organizationalUnit
ou: people

dn: uid=alice,ou=people,$base
objectClass: inetOrgPerson
uid: alice
cn: Alice Archer
sn: Archer
mail: alice@ralvirio.test

dn: uid=bob,ou=people,$base
objectClass: inetOrgPerson
uid: bob
cn: Bob Baker
sn: Baker
mail: bob@ralvirio.test
LDIF
[ "$(ldapsearch -x -LLL -H ldap://127.0.0.1:389 -b "ou=people,$base" "(objectClass=inetOrgPerson)" uid | grep -c '^uid:')" = 2 ] \
  || { echo "slapd: the two users are missing" >&2; exit 1; }
