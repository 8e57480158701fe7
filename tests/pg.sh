#!/bin/bash
# Starts a throw-away PostgreSQL for the tests on 127.0.0.1:5433 (trust login as user postgres), unless one runs.
export LC_ALL=C  # initdb refuses a LANG whose locale this machine lacks (de_DE on a fresh machine)
PGBIN=$(ls -d /usr/lib/postgresql/*/bin | sort -V | tail -1)
DIR=/tmp/tbatarcgis-pg
if ! "$PGBIN/pg_isready" -q -h 127.0.0.1 -p 5433; then
	rm -rf "$DIR" && mkdir -p "$DIR" && chown postgres "$DIR"
	AS=""; [ "$(id -u)" = 0 ] && AS="runuser -u postgres --"
	$AS "$PGBIN/initdb" -D "$DIR/data" -E UTF8 -A trust -U postgres >/dev/null
	$AS "$PGBIN/pg_ctl" -D "$DIR/data" -o "-p 5433 -k $DIR -c listen_addresses=127.0.0.1" -l "$DIR/log" -w start >/dev/null
fi
