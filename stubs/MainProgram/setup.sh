#!/usr/bin/env bash
# Stand-in for the main program's installation: makes its database from MainDatabase.sql (if it
# is not there yet) in DB_FOLDER and writes its INI, pointing at that database, beside the program.
# Usage: setup.sh PROGRAM_FOLDER DB_FOLDER
set -e
here=$(cd "$(dirname "$0")" && pwd)
program=$(cd "$1" && pwd)
mkdir -p "$2"
db=$(cd "$2" && pwd)
[ -f "$db/Materials Manager.mdb" ] || sqlite3 "$db/Materials Manager.mdb" < "$here/MainDatabase.sql"
sed "/^DatabaseFile=/s|MAINDB_FOLDER|$db|" "$here/Materials Manager.ini" > "$program/Materials Manager.ini"
