#!/bin/sh
# Preparación única (como root): inicia MariaDB si no está corriendo, crea la base ps_permisos,
# su usuario y sus tablas, y define el DSN ODBC "PS_Permisos" (cadena de conexión "DSN=PS_Permisos;").
set -e
cd "$(dirname "$0")"
if ! mariadb-admin ping >/dev/null 2>&1; then
    service mariadb start
fi
mariadb -e "CREATE DATABASE IF NOT EXISTS ps_permisos;
CREATE USER IF NOT EXISTS 'permisos'@'localhost' IDENTIFIED BY 'permisos';
GRANT ALL ON ps_permisos.* TO 'permisos'@'localhost';"
mariadb ps_permisos < src/PV_Permisos/PrjPermisosNET6Ver8d3/Permisos.sql
odbcinst -i -s -l -r <<'DSN'
[PS_Permisos]
Driver=MariaDB Unicode
SERVER=localhost
DATABASE=ps_permisos
USER=permisos
PASSWORD=permisos
DSN
