#!/usr/bin/env bash
# Builds the solution and runs every test. Installs and starts what the tests need.
set -uo pipefail
cd "$(dirname "$0")/.."

. tests/services.sh

# Notification stand-ins: Vatan messaging service (stubs/saas_standin.py) and an SMTP server (aiosmtpd).
export VATAN_URL=http://127.0.0.1:5070/ VATAN_RECORD=/tmp/chrono-vatan.jsonl SMTP_PORT=2525 SMTP_MAILDIR=/tmp/chrono-maildir
# The stand-in also serves update packages, one folder per version under UPDATES_DIR (the update tests fill it).
export UPDATES_DIR=/tmp/chrono-updates
# SaaS API: the key registration accepts, a device answered as revoked, the registration screen's public-IP lookup.
export SAAS_URL=${VATAN_URL%/} SAAS_API_KEY=11111111-1111-1111-1111-111111111111 SAAS_REVOKED_DEVICE=REVOKED-DEVICE CHRONO_PUBLIC_IP_URL=${VATAN_URL}ip
python3 stubs/saas_standin.py --port 5070 --record "$VATAN_RECORD" --updates "$UPDATES_DIR" --api-key "$SAAS_API_KEY" --revoked "$SAAS_REVOKED_DEVICE" 2>/tmp/chrono-vatan.log & vatan_pid=$!
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:$SMTP_PORT -c aiosmtpd.handlers.Mailbox "$SMTP_MAILDIR" >/tmp/chrono-smtp.log 2>&1 & smtp_pid=$!
for i in $(seq 30); do curl -s "$VATAN_URL" >/dev/null && (exec 3<>/dev/tcp/127.0.0.1/$SMTP_PORT) 2>/dev/null && break; sleep 1; done

dotnet test ChronoBackup.sln 2>&1 | tee /tmp/chrono-test.log
rc=${PIPESTATUS[0]}
kill $vatan_pid $smtp_pid 2>/dev/null
passed=$(grep -oE 'Passed: +[0-9]+' /tmp/chrono-test.log | grep -oE '[0-9]+' | awk "{s+=\$1} END {print s+0}")
failed=$(grep -oE 'Failed: +[0-9]+' /tmp/chrono-test.log | grep -oE '[0-9]+' | awk "{s+=\$1} END {print s+0}")
echo "$passed passed, $failed failed"
exit $rc
