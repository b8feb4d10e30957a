#!/bin/bash
# Part of the data-server stand-in (stubs/DataServer): installs MariaDB where it is missing, starts it
# on 127.0.0.1, creates the database and user named in src/FENVORIO/Properties/Resources.resx and loads
# the schema src/FENVORIO/Models/utms_history.sql. Run as root.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
resx="$root/src/FENVORIO/Properties/Resources.resx"
value() { sed -n "/<data name=\"$1\"/,/<\/data>/s:.*<value>\(.*\)</value>.*:\1:p" "$resx"; }
db=$(value SQL_DatabaseName); user=$(value SQL_UserName); pass=$(value SQL_UserNamePassword)

if ! command -v mariadbd >/dev/null 2>&1; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q mariadb-server
fi
if ! mariadb-admin ping >/dev/null 2>&1; then
  mkdir -p /run/mysqld && chown mysql:mysql /run/mysqld
  (mariadbd-safe --bind-address=127.0.0.1 >/dev/null 2>&1 &)
  for _ in $(seq 60); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 1; done
fi
mariadb <<SQL
CREATE DATABASE IF NOT EXISTS \`$db\`;
CREATE USER IF NOT EXISTS '$user'@'localhost' IDENTIFIED BY '$pass';
CREATE USER IF NOT EXISTS '$user'@'127.0.0.1' IDENTIFIED BY '$pass';
GRANT ALL ON \`$db\`.* TO '$user'@'localhost';
GRANT ALL ON \`$db\`.* TO '$user'@'127.0.0.1';
SQL
mariadb "$db" < "$root/src/FENVORIO/Models/utms_history.sql"
echo "MariaDB ready: database $db, user $user"
