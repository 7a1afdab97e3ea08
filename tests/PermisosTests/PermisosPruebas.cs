using System.Data.Odbc;
using PS_Conexiones;
using PS_PermisosNET;
using PSRegistros;
using Xunit;

namespace PermisosTests
{
    /// <summary>
    /// Pruebas de Permisos contra la base ps_permisos (MariaDB) por el DSN PS_Permisos; cada prueba escribe sus propios registros
    /// </summary>
    public class PermisosPruebas
    {
        private const string sCadena = "DSN=PS_Permisos;";
        private readonly Permisos cPermisos = new Permisos();

        /// <summary>
        /// Deja en la base sólo los usuarios, menús, perfiles y configuración que usan las pruebas
        /// </summary>
        public PermisosPruebas()
        {
            // xUnit builds a new instance for each test, so this reset runs before every test.
            clsRegistros cRegistros = new clsRegistros();
            // Positional inserts follow the table's column order; the tests read it as code,
            // password 1, password 2, profile and status. The doubled apostrophe stores O'NEIL.
            string[] lstSentencias = {
                "DELETE FROM tblUsuarios;", "DELETE FROM tblMenusPV;", "DELETE FROM tblPerfilPermisos;", "DELETE FROM tblDp_Config;",
                "INSERT INTO tblUsuarios VALUES ('CAJERO','" + cRegistros.Encriptar("uno") + "','" + cRegistros.Encriptar("cajero") + "',3,1)," +
                    "('GERENTE',NULL,'" + cRegistros.Encriptar("gerente") + "',0,1),('BAJA8',NULL,NULL,3,8)," +
                    "('BAJA9','" + cRegistros.Encriptar("baja") + "',NULL,3,9),('PLANO','plano',NULL,3,1),('O''NEIL',NULL,NULL,3,1);",
                "INSERT INTO tblMenusPV VALUES ('Ventas','CAJERO'),('Ventas','BAJA8'),('Ventas','O''NEIL');",
                "INSERT INTO tblPerfilPermisos (COD_PERFIL,PV_REIMPRIMIR) VALUES (3,1);",
                "INSERT INTO tblDp_Config (Cen_Usuarios) VALUES (1);"
            };
            using (OdbcConnection con = new OdbcConnection(sCadena))
            {
                con.Open();
                // The deletes come first so the inserts never meet rows left by an earlier test.
                foreach (string sSentencia in lstSentencias)
                    new OdbcCommand(sSentencia, con).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Encuentra al usuario por su contraseña 2 y no encuentra una contraseña ajena
        /// </summary>
        [Fact]
        public void CodigoDeUsuarioPorPassword()
        {
            Assert.Equal("CAJERO", cPermisos.CodigoDeUsuarioPorPassword(sCadena, "cajero", 2, false));
            // No match gives an empty string, not null.
            Assert.Equal("", cPermisos.CodigoDeUsuarioPorPassword(sCadena, "otra", 2, false));
        }

        /// <summary>
        /// Acepta la contraseña 1 del usuario y rechaza otra
        /// </summary>
        [Fact]
        public void ValidarUsuarioContrasena()
        {
            Assert.True(cPermisos.ValidarUsuarioContrasena(sCadena, 1, "CAJERO", "uno", false));
            // "cajero" is CAJERO's second password, so asking for field 1 must fail.
            Assert.False(cPermisos.ValidarUsuarioContrasena(sCadena, 1, "CAJERO", "cajero", false));
        }

        /// <summary>
        /// Acepta sólo el perfil guardado del usuario y rechaza a un usuario que no existe
        /// </summary>
        [Fact]
        public void PerfilDeUsuario()
        {
            Assert.True(cPermisos.PerfilDeUsuario(sCadena, "CAJERO", 3, false));
            Assert.False(cPermisos.PerfilDeUsuario(sCadena, "CAJERO", 5, false));
            Assert.False(cPermisos.PerfilDeUsuario(sCadena, "NOEXISTE", 3, false));
        }

        /// <summary>
        /// Acepta a un usuario existente y rechaza uno que no existe sin mostrar mensajes (la llamada anterior los apagó)
        /// </summary>
        [Fact]
        public void PerfilPermitido()
        {
            Assert.True(cPermisos.PerfilPermitido(false, "CAJERO", sCadena));
            cPermisos.CodigoDeUsuarioPorPassword(sCadena, "cajero", 2, false);
            Assert.False(cPermisos.PerfilPermitido(false, "NOEXISTE", sCadena));
        }

        /// <summary>
        /// Permite la opción del menú que tiene el usuario y rechaza otra
        /// </summary>
        [Fact]
        public void AccesoUsuario()
        {
            Assert.True(cPermisos.AccesoUsuario(sCadena, false, Permisos.PSProyectos.PuntoDeVenta, "Ventas", "CAJERO", false));
            Assert.False(cPermisos.AccesoUsuario(sCadena, false, Permisos.PSProyectos.PuntoDeVenta, "Compras", "CAJERO", false));
        }

        /// <summary>
        /// Permite la opción al usuario de la contraseña, guarda su código y rechaza una contraseña ajena
        /// </summary>
        [Fact]
        public void AccesoPassword()
        {
            Assert.True(cPermisos.AccesoPassword(sCadena, false, Permisos.PSProyectos.PuntoDeVenta, "Ventas", "cajero", false));
            // This reads the code kept by the successful call just above, so the two calls must
            // stay in this order.
            Assert.Equal("CAJERO", cPermisos.CodigoDelUsuario());
            Assert.False(cPermisos.AccesoPassword(sCadena, false, Permisos.PSProyectos.PuntoDeVenta, "Ventas", "otra", false));
        }

        /// <summary>
        /// Permite la autorización que da el perfil y rechaza la que no da
        /// </summary>
        [Fact]
        public void AutorizacionUsuario()
        {
            Assert.True(cPermisos.AutorizacionUsuario(sCadena, false, Permisos.OpcionesDeAutorizacion.PV_ReimprimirNotaVenta, "CAJERO", false));
            // Passes only because the fixture leaves this permission at its default.
            Assert.False(cPermisos.AutorizacionUsuario(sCadena, false, Permisos.OpcionesDeAutorizacion.PV_AplicarDescuentoVenta, "CAJERO", false));
        }

        /// <summary>
        /// Permite la autorización al usuario de la contraseña y rechaza una contraseña ajena
        /// </summary>
        [Fact]
        public void AutorizacionPassword()
        {
            Assert.True(cPermisos.AutorizacionPassword(sCadena, false, Permisos.OpcionesDeAutorizacion.PV_ReimprimirNotaVenta, "cajero", false));
            Assert.False(cPermisos.AutorizacionPassword(sCadena, false, Permisos.OpcionesDeAutorizacion.PV_ReimprimirNotaVenta, "otra", false));
        }

        /// <summary>
        /// Una opción centralizada se permite al usuario matriz (perfil 0) y se rechaza a otro
        /// </summary>
        [Fact]
        public void PermisoOpcionCentralizada()
        {
            Assert.True(cPermisos.PermisoOpcionCentralizada(sCadena, sCadena, Permisos.OpcionesCentralizadas.Usuarios, "GERENTE", false));
            Assert.False(cPermisos.PermisoOpcionCentralizada(sCadena, sCadena, Permisos.OpcionesCentralizadas.Usuarios, "CAJERO", false));
        }

        /// <summary>
        /// Una opción sin centralizar, o sin cadena de dependencia, se permite a cualquier usuario
        /// </summary>
        [Fact]
        public void OpcionSinCentralizarOSinDependenciaSePermite()
        {
            Assert.True(cPermisos.PermisoOpcionCentralizada(sCadena, sCadena, Permisos.OpcionesCentralizadas.Monedas, "CAJERO", false));
            // An empty dependency string allows access even for a centralized option.
            Assert.True(cPermisos.PermisoOpcionCentralizada(sCadena, "", Permisos.OpcionesCentralizadas.Usuarios, "CAJERO", false));
        }

        /// <summary>
        /// Un usuario con estatus 8 o 9 se rechaza
        /// </summary>
        [Fact]
        public void UsuarioConEstatus8o9SeRechaza()
        {
            // BAJA8 does have the Ventas row, so only its status can reject it.
            Assert.False(cPermisos.AccesoUsuario(sCadena, false, Permisos.PSProyectos.PuntoDeVenta, "Ventas", "BAJA8", false));
            // "baja" is BAJA9's real password, so the rejection comes from status 9.
            Assert.False(cPermisos.ValidarUsuarioContrasena(sCadena, 1, "BAJA9", "baja", false));
        }

        /// <summary>
        /// Una contraseña guardada de 10 caracteres o menos se compara como texto
        /// </summary>
        [Fact]
        public void PasswordDe10CaracteresOMenosSeComparaComoTexto()
        {
            // Encriptar never returns fewer than 24 characters, so the stored 'plano' cannot be an
            // encrypted value.
            Assert.True(cPermisos.ValidarUsuarioContrasena(sCadena, 1, "PLANO", "plano", false));
        }

        /// <summary>
        /// Un proyecto sin tabla de menús (Concentrador) se rechaza
        /// </summary>
        [Fact]
        public void ProyectoSinTablaDeMenusSeRechaza()
        {
            // CAJERO has Ventas in the point-of-sale menus, so the rejection comes from the
            // project.
            Assert.False(cPermisos.AccesoUsuario(sCadena, false, Permisos.PSProyectos.Concentrador, "Ventas", "CAJERO", false));
        }

        /// <summary>
        /// Un código de usuario con apóstrofo se busca sin romper la sentencia SQL
        /// </summary>
        [Fact]
        public void CodigoConApostrofeNoRompeSQL()
        {
            Assert.True(cPermisos.AccesoUsuario(sCadena, false, Permisos.PSProyectos.PuntoDeVenta, "Ventas", "O'NEIL", false));
        }

        /// <summary>
        /// Una cadena de SQL Server que no tiene las seis partes se usa tal como se recibió
        /// </summary>
        [Fact]
        public void CadenaDeSQLServerSinSeisPartesSeConserva()
        {
            // Only four semicolon-separated parts.
            const string sCadenaSQLServer = "Server=localhost;Database=ps_permisos;Integrated Security=True;Connect Timeout=1";
            Conexiones.Conexion(sCadenaSQLServer);
            // Read through the type, so it holds whatever the last Conexion call left.
            Assert.Equal(sCadenaSQLServer, Conexiones.sCadenaDeConexionGlobal);
        }
    }
}
