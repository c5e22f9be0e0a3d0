# Sourced by tests/run.sh: installs what the tests use and starts, on loopback, the database servers
# and the S3 stand-in, and exports where they are.
export DEBIAN_FRONTEND=noninteractive
need=""
# The database servers, their clients and dump tools; curl, which waits for the stand-ins and makes the
# S3 bucket; DejaVu Sans for the QuestPDF stand-in, pdftotext to read the reports back; aiosmtpd for
# /usr/bin/python3, the SMTP stand-in (moto and boto3 come with the machine's python3).
for p in mariadb-server mariadb-client firebird3.0-server firebird3.0-utils postgresql-15 postgresql-client-15 \
         curl fonts-dejavu-core poppler-utils python3-aiosmtpd; do
    dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
    apt-get update -qq && apt-get install -y -qq $need >/dev/null
fi

service postgresql start >/dev/null
service mariadb start >/dev/null
service firebird3.0 start >/dev/null

su postgres -c "psql -qc \"ALTER USER postgres PASSWORD 'chrono'\"" >/dev/null
mysql -e "CREATE USER IF NOT EXISTS 'chrono'@'localhost' IDENTIFIED BY 'chrono';
          CREATE USER IF NOT EXISTS 'chrono'@'127.0.0.1' IDENTIFIED BY 'chrono';
          GRANT ALL ON *.* TO 'chrono'@'localhost'; GRANT ALL ON *.* TO 'chrono'@'127.0.0.1';
          CREATE DATABASE IF NOT EXISTS chrono_test;
          CREATE TABLE IF NOT EXISTS chrono_test.items(id int, name varchar(50));
          INSERT INTO chrono_test.items VALUES (1, 'a');"
. /etc/firebird/3.0/SYSDBA.password
FB_DB=/var/lib/firebird/3.0/data/chrono_test.fdb
if [ ! -f "$FB_DB" ]; then
    echo "CREATE DATABASE 'localhost:$FB_DB' USER 'SYSDBA' PASSWORD '$ISC_PASSWORD';
          CREATE TABLE items(id int, name varchar(50)); INSERT INTO items VALUES (1, 'a'); COMMIT;" | isql-fb -q
fi
su postgres -c "psql -qc 'CREATE DATABASE chrono_test'" >/dev/null 2>&1
su postgres -c "psql -q -d chrono_test -c 'CREATE TABLE IF NOT EXISTS items(id int, name text); INSERT INTO items VALUES (1, '\''a'\'')'" >/dev/null

export PG_HOST=127.0.0.1 PG_PORT=5432 PG_USER=postgres PG_PASSWORD=chrono
export MYSQL_HOST=127.0.0.1 MYSQL_PORT=3306 MYSQL_USER=chrono MYSQL_PASSWORD=chrono
export FB_HOST=127.0.0.1 FB_PORT=3050 FB_USER=SYSDBA FB_PASSWORD="$ISC_PASSWORD" FB_DATABASE="$FB_DB"

export S3_PORT=5055 S3_URL=http://127.0.0.1:5055
pkill -f "moto.server.*$S3_PORT" 2>/dev/null
python3 -m moto.server -H 127.0.0.1 -p "$S3_PORT" >/tmp/chrono-moto.log 2>&1 &
for i in $(seq 30); do curl -s "$S3_URL" >/dev/null && break; sleep 1; done
# The tests' chunk bucket; the agent's code expects its bucket to exist.
export S3_BUCKET=chrono-test
curl -s -X PUT "$S3_URL/$S3_BUCKET" >/dev/null
