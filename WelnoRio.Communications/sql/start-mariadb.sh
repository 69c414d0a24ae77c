#!/bin/bash
# Starts MariaDB on this machine for the program and the tests (listening on 127.0.0.1 only, run as
# root), creates the database and its user, loads schema.sql and writes database.xml, the
# DatabaseServer settings file that the program reads from its settings folder
# (~/.config/WelnoRio under Mono).
#
#   bash start-mariadb.sh
#
# Environment (all optional):
#   WELNORIO_DATABASE_XML   where to write database.xml (default: $HOME/.config/WelnoRio/database.xml;
#                           the tests read the file named by this variable)
#   WELNORIO_DB_NAME, WELNORIO_DB_USER, WELNORIO_DB_PASSWORD   (default: welnorio, welnorio, welnorio)
# A server already running is used as it is. Running the script again keeps the data.
set -euo pipefail

DB_NAME="${WELNORIO_DB_NAME:-welnorio}"
DB_USER="${WELNORIO_DB_USER:-welnorio}"
DB_PASSWORD="${WELNORIO_DB_PASSWORD:-welnorio}"
HOME="${HOME:-$(getent passwd "$(id -un)" | cut -d: -f6)}"
SETTINGS_FILE="${WELNORIO_DATABASE_XML:-$HOME/.config/WelnoRio/database.xml}"
SCHEMA="$(cd "$(dirname "$0")" && pwd)/schema.sql"
LOG=/var/log/welnorio-mariadb.log

if ! mariadb-admin --protocol=socket ping >/dev/null 2>&1; then
    mkdir -p /run/mysqld
    chown mysql:mysql /run/mysqld
    if [ ! -d /var/lib/mysql/mysql ]; then
        mariadb-install-db --user=mysql --datadir=/var/lib/mysql >>"$LOG" 2>&1
    fi
    # Started directly (containers have no init system); the server outlives this script.
    nohup mariadbd --user=mysql --bind-address=127.0.0.1 --port=3306 >>"$LOG" 2>&1 </dev/null &
    for i in $(seq 1 60); do
        mariadb-admin --protocol=socket ping >/dev/null 2>&1 && break
        sleep 1
    done
    if ! mariadb-admin --protocol=socket ping >/dev/null 2>&1; then
        echo "start-mariadb.sh: MariaDB did not start; see $LOG" >&2
        tail -n 20 "$LOG" >&2 || true
        exit 1
    fi
fi

# root connects through the socket (unix_socket authentication). The program connects over TCP to
# 127.0.0.1, so the user is made for that host as well as for localhost.
mariadb --protocol=socket <<SQL
CREATE DATABASE IF NOT EXISTS \`$DB_NAME\` CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
CREATE USER IF NOT EXISTS '$DB_USER'@'127.0.0.1' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'127.0.0.1';
FLUSH PRIVILEGES;
SQL
mariadb --protocol=socket "$DB_NAME" < "$SCHEMA"

mkdir -p "$(dirname "$SETTINGS_FILE")"
cat > "$SETTINGS_FILE" <<XML
<?xml version="1.0" encoding="utf-8"?>
<DatabaseServer xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">
  <Name>local</Name>
  <Server>127.0.0.1</Server>
  <Database>$DB_NAME</Database>
  <Username>$DB_USER</Username>
  <Password>$DB_PASSWORD</Password>
</DatabaseServer>
XML
echo "MariaDB ready on 127.0.0.1:3306, database $DB_NAME; settings in $SETTINGS_FILE"
