using System;
using System.Data;
using System.Data.Common;
using System.Windows.Forms;
using PS_Conexiones;
using PSRegistros;

namespace PS_PermisosNET
{
    /// <summary>
    /// Every public method first overwrites the shared fields below and then calls private helpers
    /// that read them, so one instance must not serve overlapping calls. Each field assignment must
    /// also come before the helper that reads it.
    /// </summary>
    public class Permisos
    {
        /// <summary>
        /// PermisoAutorizacion maps each value to a column of tblPerfilPermisos. Ninguna, or any
        /// value with no case there, is denied without a message.
        /// </summary>
        public enum OpcionesDeAutorizacion { Ninguna = 0, PV_BorrarModulo = 1, PV_CambiarPreciosVenta = 2, PV_LimpiarVentaSalir = 3, PV_CancelarRenglonVenta = 4, PV_AplicarDescuentoVenta = 5, PV_ReimprimirNotaVenta = 6, PV_EliminarVentaEnEspera = 7, PV_IngresoRetiroPago = 8, PV_AutorizarMovimientoCxC = 9, PV_AutorizarMovimientoAlmacen = 10, FF_PasswordEnComandas = 11, CP_BorrarModulo = 12, CP_TraspasosDePresupuesto = 13, CP_AutorizarRequisicion = 14, CP_AutorizarOrdenCompra = 15, CP_AutorizarRemision = 16, CP_AutorizarRecepcion = 17, CP_SurtirRequisicion = 18, CP_AutorizarMovimientoCxP = 19, GT_BorrarModulo = 20, GT_AutorizarMovimientoGastos = 21, GT_AutorizarMovimientoTesoreria = 22, GT_CancelarConciliacion = 23, GT_ReabrirConciliacion = 24, PV_AutorizarBloqueoApartados = 25, FF_TransfCuentaMoverMesa = 26, CP_AutorizarComplementoOC = 27 }

        /// <summary>
        /// PermisoOpcionCentralizada maps each value to a Cen_ column of tblDp_Config.
        /// </summary>
        public enum OpcionesCentralizadas { Parametros = 0, Usuarios = 1, Folios = 2, Monedas = 3, Impuestos = 4, FormasPago = 5, Vendedores = 6, Almacenes = 7}

        /// <summary>
        /// The numbers are not contiguous. PermisoAcceso maps each project to its own menu table,
        /// and Concentrador and GeneradorPolizas have none, so access for them is always denied.
        /// </summary>
        public enum PSProyectos { PuntoDeVenta = 10, Restaurantes = 11, Concentrador = 12, GeneradorPolizas = 13, Compras_Presupuestos = 20, Gastos_Tesoreria = 30, Liquidaciones = 40, EntregaDomicilio = 50, ConsultorioAnexo = 60 }

        private bool bMostrarMensajes;
        /// <summary>
        /// This is concatenated into the column name, so 1 reads PASS1_USU and 2 reads PASS2_USU.
        /// </summary>
        private byte iNumeroPasswordCompara;
        private string sCodigoDeUsuario;
        private string sPasswordDelUsuario;
        private string sNombreOpcionMenu;
        private PSProyectos psProyectoActual;
        private OpcionesDeAutorizacion psOpcionAutorizacion;
        /// <summary>
        /// Crea la clase con los valores iniciales (se deben mostrar los mensajes)
        /// </summary>
        public Permisos()
        {
            Class_Initialize();
        }

        /// <summary>
        /// Inicializa la clase indicando que se deben mostrar los mensajes
        /// </summary>
        private void Class_Initialize()
        {
            bMostrarMensajes = true;
        }

        /// <summary>
        /// Obtiene el código del usuario iniciado
        /// </summary>
        /// <returns>Regresa el código del usuario actual</returns>
        public string CodigoDelUsuario()
        {
            return sCodigoDeUsuario;
        }

        /// <summary>
        /// Obtiene el código del usuario a través de la contraseña proporcionada (se debe lanzar antes de iniciar visualización del punto de venta)
        /// </summary>
        /// <param name="CadenaDeConexion">Contiene la cadena de conexión del sistema</param>
        /// <param name="PasswordDeUsuario">Indica la contraseña del usuario (se encripta automáticamente)</param>
        /// <param name="NumeroDePassword">Indica el número de la contraseña que se está comparando (1 o 2)</param>
        /// <param name="MostrarMensajes">Indica si se deben mostrar mensajes de advertencia</param>
        /// <returns>Regresa el código del usuario encontrado</returns>
        public string CodigoDeUsuarioPorPassword(string CadenaDeConexion, string PasswordDeUsuario, byte NumeroDePassword, bool MostrarMensajes)
        {
            bMostrarMensajes = MostrarMensajes;
            sPasswordDelUsuario = PasswordDeUsuario;
            iNumeroPasswordCompara = NumeroDePassword;
            return ObtenerCodigoDeUsuario(CadenaDeConexion);
        }

        /// <summary>
        /// Valida si un usuario específico tiene el perfil indicado como parámetro (se debe lanzar antes de verificar que exista un usuario)
        /// </summary>
        /// <param name="CadenaDeConexion">Contiene la cadena de conexión del sistema</param>
        /// <param name="CodigoDeUsuario">Indica el código del usuario que se debe buscar</param>
        /// <param name="CodigoPerfilUsuario">Indica el código del perfil que se debe validar</param>
        /// <param name="MostrarMensajes">Indica si se deben mostrar mensajes de advertencia</param>
        /// <returns>Booleano indicando si el usuario tiene o no acceso a la opción</returns>
        public bool PerfilDeUsuario(String CadenaDeConexion, String CodigoDeUsuario, byte CodigoPerfilUsuario, bool MostrarMensajes)
        {
            bool PerfilDeUsuario = false;
            byte iPerfilDelUsuario = 0;
            bMostrarMensajes = MostrarMensajes;
            sCodigoDeUsuario = CodigoDeUsuario;
            // The && stops when the lookup fails. An unknown user is therefore never reported as
            // having profile 0, even though the lookup leaves the byte at 0.
            PerfilDeUsuario = ObtenerPerfilDeUsuario(ref iPerfilDelUsuario,CadenaDeConexion) && iPerfilDelUsuario == CodigoPerfilUsuario;
            return PerfilDeUsuario;
        }

        /// <summary>
        /// Valida si el usuario seleccionado tiene acceso a la opción del menú principal
        /// </summary>
        /// <param name="CadenaDeConexion">Contiene la cadena de conexión del sistema</param>
        /// <param name="EmpresaEsDependencia">Indica si la empresa actual es dependencia</param>
        /// <param name="ProyectoActual">Enumerador del proyecto actual</param>
        /// <param name="NombreOpcionMenu">Nombre de la opción del menú principal (se valida contra la tabla de menús)</param>
        /// <param name="CodigoDeUsuario">Indica el código del usuario</param>
        /// <param name="MostrarMensajes">Indica si se deben mostrar mensajes de advertencia</param>
        /// <returns>Booleano indicando si el usuario tiene o no acceso a la opción</returns>
        public bool AccesoUsuario(String CadenaDeConexion, bool EmpresaEsDependencia, PSProyectos ProyectoActual, String NombreOpcionMenu, String CodigoDeUsuario, bool MostrarMensajes)
        {
            bool AccesoUsuario = false;
            bMostrarMensajes = MostrarMensajes;
            sCodigoDeUsuario = CodigoDeUsuario;
            psProyectoActual = ProyectoActual;
            sNombreOpcionMenu = NombreOpcionMenu;
            // The order matters: the existence check runs first, and status and menu permission
            // are queried only for a user row that exists. Each failing step shows its own
            // message, so at most one message appears per call.
            if (PerfilPermitido(EmpresaEsDependencia,sCodigoDeUsuario,CadenaDeConexion) && EstatusValido(CadenaDeConexion))
                AccesoUsuario = PermisoAcceso(CadenaDeConexion);
            return AccesoUsuario;
        }

        /// <summary>
        /// Valida la contraseña del usuario seleccionado
        /// </summary>
        /// <param name="CadenaDeConexion">Contiene la cadena de conexión del sistema</param>
        /// <param name="CodigoDePassword">Indica el campo de la contraseña que se debe validar (1 o 2)</param>
        /// <param name="CodigoDeUsuario">Indica el código del usuario</param>
        /// <param name="PasswordDeUsuario">Contiene la contraseña por validar (se encripta automáticamente)</param>
        /// <param name="MostrarMensajes">Indica si se deben mostrar mensajes de advertencia</param>
        /// <returns>Booleano indicando si el usuario tiene o no acceso a la opción</returns>
        public bool ValidarUsuarioContrasena(String CadenaDeConexion, byte CodigoDePassword, String CodigoDeUsuario, String PasswordDeUsuario, bool MostrarMensajes)
        {
            bool ValidarUsuarioContrasena = false;
            bool Valida = false;
            String sPasswordDescifradoTemporal = "";
            String sPasswordGuardadoTemporal = "";

            // Helper messages are turned off here, so EstatusValido stays silent and the
            // MostrarMensajes parameter alone decides which single message appears below.
            bMostrarMensajes = false;
            iNumeroPasswordCompara = CodigoDePassword;
            sCodigoDeUsuario = CodigoDeUsuario;
            psProyectoActual = PSProyectos.PuntoDeVenta;
            sPasswordDelUsuario = PasswordDeUsuario;
            DbConnection con = Conexiones.Conexion(CadenaDeConexion);
            // Column 1 holds the stored password taken from the column chosen by CodigoDePassword.
            DbDataReader Reg = Conexiones.DevuelveDataReader(con, "SELECT COD_USU,(PASS" + iNumeroPasswordCompara + "_USU) AS PSSWRD FROM tblUsuarios WHERE COD_USU='" + TextoSQL(sCodigoDeUsuario) + "';");
            if (Reg.HasRows)
            {
                Reg.Read();
                if (Convert.ToString(Reg.GetValue(1)) != null)
                {
                    sPasswordGuardadoTemporal = Reg.GetValue(1).ToString() ?? "";
                    Valida = true;
                }
            }
            // The connection is closed before EstatusValido, which opens its own.
            con.Close();
            if (Valida)
            {
                if (EstatusValido(CadenaDeConexion))
                {
                    // Stored values of 10 characters or fewer are not decrypted and are compared
                    // as stored. For example, a stored 8-character value must equal the typed text
                    // exactly.
                    sPasswordDescifradoTemporal = Encadenar(false, sPasswordGuardadoTemporal);
                    if (sPasswordDescifradoTemporal == sPasswordDelUsuario)
                        ValidarUsuarioContrasena = true;
                    else if (MostrarMensajes)
                        _ = MessageBox.Show("Contraseña incorrecta", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }
                else if (MostrarMensajes)
                    _ = MessageBox.Show("Usuario cancelado", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (MostrarMensajes)
                _ = MessageBox.Show("Usuario no existe", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return ValidarUsuarioContrasena;
        }

        /// <summary>
        /// Valida el acceso al usuario de acuerdo a la contraseña seleccionada
        /// </summary>
        /// <param name="CadenaDeConexion">Contiene la cadena de conexión del sistema</param>
        /// <param name="EmpresaEsDependencia">Indica si la empresa actual es dependencia</param>
        /// <param name="ProyectoActual">Enumerador del proyecto actual</param>
        /// <param name="NombreOpcionMenu">Nombre de la opción del menú principal (se valida contra la tabla de menús)</param>
        /// <param name="PasswordDeUsuario">Indica la contraseña del usuario (se encripta automáticamente)</param>
        /// <param name="MostrarMensajes">Indica si se deben mostrar mensajes de advertencia</param>
        /// <returns>Booleano indicando si el usuario tiene o no acceso a la opción</returns>
        public bool AccesoPassword(String CadenaDeConexion, bool EmpresaEsDependencia, PSProyectos ProyectoActual, String NombreOpcionMenu, String PasswordDeUsuario, bool MostrarMensajes)
        {
            bool AccesoPassword = false;
            bMostrarMensajes = MostrarMensajes;
            sPasswordDelUsuario = PasswordDeUsuario;
            // Lookup by password always uses the second password column here.
            iNumeroPasswordCompara = 2;
            // This returns an empty string when no row matches, and the Length check below then
            // skips every further query.
            sCodigoDeUsuario = ObtenerCodigoDeUsuario(CadenaDeConexion);
            psProyectoActual = ProyectoActual;
            sNombreOpcionMenu = NombreOpcionMenu;
            if (sCodigoDeUsuario.Length > 0 && PerfilPermitido(EmpresaEsDependencia,sCodigoDeUsuario,CadenaDeConexion) && EstatusValido(CadenaDeConexion))
                AccesoPassword = PermisoAcceso(CadenaDeConexion);
            return AccesoPassword;
        }

        /// <summary>
        /// Valida el acceso de un usuario de acuerdo a la opción de autorización seleccionada
        /// </summary>
        /// <param name="CadenaDeConexion">Contiene la cadena de conexión del sistema</param>
        /// <param name="EmpresaEsDependencia">Indica si la empresa actual es dependencia</param>
        /// <param name="OpcionParaAutorizacion">Indica la opción por validar en autorización </param>
        /// <param name="CodigoDeUsuario">Indica el código del usuario</param>
        /// <param name="MostrarMensajes">Indica si se deben mostrar mensajes de advertencia</param>
        /// <returns>Booleano indicando si el usuario tiene o no acceso a la opción</returns>
        public bool AutorizacionUsuario(String CadenaDeConexion, bool EmpresaEsDependencia, OpcionesDeAutorizacion OpcionParaAutorizacion, String CodigoDeUsuario, bool MostrarMensajes)
        {
            bool AutorizacionUsuario = false;
            bMostrarMensajes = MostrarMensajes;
            sCodigoDeUsuario = CodigoDeUsuario;
            psOpcionAutorizacion = OpcionParaAutorizacion;
            if (PerfilPermitido(EmpresaEsDependencia,sCodigoDeUsuario,CadenaDeConexion) && EstatusValido(CadenaDeConexion))
                AutorizacionUsuario = PermisoAutorizacion(CadenaDeConexion);
            return AutorizacionUsuario;
        }

        /// <summary>
        /// Valida el acceso de un usuario a una opción específica con contraseña
        /// </summary>
        /// <param name="CadenaDeConexion">Contiene la cadena de conexión del sistema</param>
        /// <param name="EmpresaEsDependencia">Indica si la empresa actual es dependencia</param>
        /// <param name="OpcionParaAutorizacion">Indica la opción por validar en autorización </param>
        /// <param name="PasswordDeUsuario">Indica la contraseña del usuario (se encripta automáticamente)</param>
        /// <param name="MostrarMensajes">Indica si se deben mostrar mensajes de advertencia</param>
        /// <returns>Booleano indicando si el usuario tiene o no acceso a la opción</returns>
        public bool AutorizacionPassword(String CadenaDeConexion, bool EmpresaEsDependencia, OpcionesDeAutorizacion OpcionParaAutorizacion, String PasswordDeUsuario, bool MostrarMensajes)
        {
            bool AutorizacionPassword = false;

            bMostrarMensajes = MostrarMensajes;
            sPasswordDelUsuario = PasswordDeUsuario;
            // Like AccesoPassword, this always matches against PASS2_USU.
            iNumeroPasswordCompara = 2;
            sCodigoDeUsuario = ObtenerCodigoDeUsuario(CadenaDeConexion);
            psOpcionAutorizacion = OpcionParaAutorizacion;
            // Length is checked first, so no profile or status query runs with an empty user code.
            if (sCodigoDeUsuario.Length > 0 && PerfilPermitido(EmpresaEsDependencia,sCodigoDeUsuario,CadenaDeConexion) && EstatusValido(CadenaDeConexion))
                AutorizacionPassword = PermisoAutorizacion(CadenaDeConexion);
            return AutorizacionPassword;
        }

        /// <summary>
        /// Valida el acceso del usuario de acuerdo a su perfil
        /// </summary>
        /// <param name="bEsDependencia">Indica si está validando en una empresa dependencia</param>
        /// <param name="sCodigoDeUsuarioIngresado">Contiene el código del usuario ingresado</param>
        /// <param name="Cadena">Variable que contiene la cadena de conexión</param>
        /// <returns>Booleano indicando si el usuario puede o no acceder a la sección</returns>
        public bool PerfilPermitido(bool bEsDependencia, String sCodigoDeUsuarioIngresado, String Cadena)
        {
            DbDataReader Reg;
            // The check passes whenever a row for the code exists, whatever TIP_USU holds.
            bool PerfilPermitido = false;
            DbConnection con = null;
            con = Conexiones.Conexion(Cadena);
            Reg = Conexiones.DevuelveDataReader(con, "SELECT TIP_USU FROM tblUsuarios WHERE COD_USU='" + TextoSQL(sCodigoDeUsuarioIngresado) + "';");
            if (Reg.HasRows)
                PerfilPermitido = true;
            con.Close();
            if (!PerfilPermitido && bMostrarMensajes)
                _ = MessageBox.Show("Usuario no autorizado para la operación", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return PerfilPermitido;
        }
        /// <summary>
        /// Valida el acceso del usuario de acuerdo a centralizado
        /// </summary>
        /// <param name="CadenaDeConexionGlobal">Contiene la cadena de conexión global</param>
        /// <param name="CadenaDeConexionDependencia">Contiene la cadena de conexión de la dependencia</param>
        /// <param name="OpcionPorValidar">Indica la opción que se desea validar</param>
        /// <param name="UsuarioActivo">Contiene el código del usuario ingresado</param>
        /// <param name="MostrarMensaje">Indica si se deben mostrar mensajes de advertencia</param>
        /// <returns>Booleano indicando si el usuario puede o no acceder a la sección</returns>
        public bool PermisoOpcionCentralizada(String CadenaDeConexionGlobal, String CadenaDeConexionDependencia, OpcionesCentralizadas OpcionPorValidar, String UsuarioActivo, bool MostrarMensaje)
        {
            bool PermisoOpcionCentralizada = false, EsMatriz, EsCentralizado;
            String CampoConfigura;
            DbDataReader Reg;
            // An empty dependency connection string means there is nothing to centralize, so
            // access is granted without any query.
            if (CadenaDeConexionDependencia.Length > 0)
            {
                EsMatriz = false;
                EsCentralizado = false;
                DbConnection con = Conexiones.Conexion(CadenaDeConexionGlobal);
                Reg = Conexiones.DevuelveDataReader(con, "SELECT TIP_USU FROM tblUsuarios WHERE COD_USU='" + TextoSQL(UsuarioActivo) + "';");
                if (Reg.HasRows)
                {
                    Reg.Read();
                    if (Convert.ToString(Reg.GetValue(0)) != null)
                    {
                        // Only TIP_USU with text "0" counts as matriz. A missing user or any other
                        // value leaves EsMatriz false.
                        if (Reg.GetValue(0).ToString() == "0")
                            EsMatriz = true;
                    }
                }
                con.Close();
                switch (OpcionPorValidar)
                {
                    case OpcionesCentralizadas.Parametros:
                        CampoConfigura = "Cen_Parametros";
                        break;
                    case OpcionesCentralizadas.Usuarios:
                        CampoConfigura = "Cen_Usuarios";
                        break;
                    case OpcionesCentralizadas.Folios:
                        CampoConfigura = "Cen_Folios";
                        break;
                    case OpcionesCentralizadas.Monedas:
                        CampoConfigura = "Cen_Monedas";
                        break;
                    case OpcionesCentralizadas.Impuestos:
                        CampoConfigura = "Cen_Impuestos";
                        break;
                    case OpcionesCentralizadas.FormasPago:
                        CampoConfigura = "Cen_FormasPago";
                        break;
                    case OpcionesCentralizadas.Vendedores:
                        CampoConfigura = "Cen_Vendedores";
                        break;
                    case OpcionesCentralizadas.Almacenes:
                        CampoConfigura = "Cen_Almacenes";
                        break;
                    default:
                        CampoConfigura = "";
                        break;
                }
                con = Conexiones.Conexion(CadenaDeConexionDependencia);
                // Only the first row of tblDp_Config is read.
                Reg = Conexiones.DevuelveDataReader(con, "SELECT (" + CampoConfigura + ") AS CAMPO_CONFIGURA FROM tblDp_Config;");
                if (Reg.HasRows)
                {
                    Reg.Read();
                    if (Convert.ToString(Reg.GetValue(0)) != null)
                    {
                        // Any value whose text is not "0" marks the option as centralized.
                        if (Reg.GetValue(0).ToString() != "0")
                            EsCentralizado = true;
                    }
                }
                con.Close();
                // Result table: if the option is not centralized, access is granted. If it is
                // centralized, access is granted only when the user is matriz.
                if (EsCentralizado)
                {
                    if (EsMatriz)
                        PermisoOpcionCentralizada = true;
                }
                if (!EsCentralizado)
                    PermisoOpcionCentralizada = true;
            }
            else
                PermisoOpcionCentralizada = true;
            if (!PermisoOpcionCentralizada)
            {
                // This uses the MostrarMensaje parameter and leaves bMostrarMensajes unchanged.
                if (MostrarMensaje)
                    _ = MessageBox.Show("La opción está centralizada y el usuario no tiene acceso", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            return PermisoOpcionCentralizada;
        }

        /// <summary>
        /// Valida si el usuario tiene acceso de acuerdo a los perfiles
        /// </summary>
        /// <param name="Cadena">Contiene la cadena de conexión</param>
        /// <returns>Booleano indicando si el usuario puede o no acceder a la sección</returns>
        private bool PermisoAcceso(String Cadena)
        {
            string sTablaMenusBD;
            DbDataReader Reg;
            bool PermisoAcceso = false;
            DbConnection con;
            switch (psProyectoActual)
            {
                case PSProyectos.PuntoDeVenta:
                    sTablaMenusBD = "tblMenusPV";
                    break;
                case PSProyectos.Restaurantes:
                    sTablaMenusBD = "tblMenusFF";
                    break;
                case PSProyectos.Compras_Presupuestos:
                    sTablaMenusBD = "tblMenusCP";
                    break;
                case PSProyectos.Gastos_Tesoreria:
                    sTablaMenusBD = "tblMenusGT";
                    break;
                case PSProyectos.Liquidaciones:
                    sTablaMenusBD = "tblMenusVR";
                    break;
                case PSProyectos.EntregaDomicilio:
                    sTablaMenusBD = "tblMenusED";
                    break;
                case PSProyectos.ConsultorioAnexo:
                    sTablaMenusBD = "tblMenusCA";
                    break;
                default:
                    sTablaMenusBD = "";
                    break;
            }
            // This returns before any query and without a message when the project has no menu
            // table.
            if (sTablaMenusBD.Length == 0)
                return false;
            con = Conexiones.Conexion(Cadena);
            // Access requires a row naming both this menu option and this user. Any such row
            // grants access, whatever its other columns hold.
            Reg = Conexiones.DevuelveDataReader(con, "SELECT * FROM " + sTablaMenusBD + " WHERE NOMBRE_OPCION='" + TextoSQL(sNombreOpcionMenu) + "' AND COD_USUARIO='" + TextoSQL(sCodigoDeUsuario) + "';");
            if (Reg.HasRows)
                PermisoAcceso = true;
            con.Close();
            if (!PermisoAcceso && bMostrarMensajes)
                _ = MessageBox.Show("Usuario no autorizado para ingresar a la opción", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return PermisoAcceso;
        }

        /// <summary>
        /// Valida si el usuario tiene acceso de acuerdo a las Opciones de Autorización
        /// </summary>
        /// <param name="Cadena">Contiene la cadena de conexión</param>
        /// <returns>Booleano indicando si el usuario puede o no acceder a la sección</returns>
        private bool PermisoAutorizacion(String Cadena)
        {
            // Set by ObtenerPerfilDeUsuario below. Permissions are read per profile, not per user.
            byte iCodigoDePerfil = 0;
            string sCampoPerfilBD;
            string sMensajePorUsar = "Usuario no autorizado para la operación";
            DbDataReader Reg;
            bool PermisoAutorizacion = false;
            DbConnection con;
            switch (psOpcionAutorizacion)
            {
                case OpcionesDeAutorizacion.PV_BorrarModulo:
                    sCampoPerfilBD = "PV_BORRARMODULO";
                    break;
                case OpcionesDeAutorizacion.PV_CambiarPreciosVenta:
                    sCampoPerfilBD = "PV_CAMBIARPRECIO";
                    break;
                case OpcionesDeAutorizacion.PV_LimpiarVentaSalir:
                    sCampoPerfilBD = "PV_LIMPIARSALIR";
                    break;
                case OpcionesDeAutorizacion.PV_CancelarRenglonVenta:
                    sCampoPerfilBD = "PV_CANCELARVEN";
                    break;
                case OpcionesDeAutorizacion.PV_AplicarDescuentoVenta:
                    sCampoPerfilBD = "PV_DESCUENTO";
                    // Only the discount option has its own denial text. All other options use the
                    // generic message.
                    sMensajePorUsar = "El usuario no puede otorgar descuentos";
                    break;
                case OpcionesDeAutorizacion.PV_ReimprimirNotaVenta:
                    sCampoPerfilBD = "PV_REIMPRIMIR";
                    break;
                case OpcionesDeAutorizacion.PV_EliminarVentaEnEspera:
                    sCampoPerfilBD = "PV_BORRARESPERA";
                    break;
                case OpcionesDeAutorizacion.PV_IngresoRetiroPago:
                    sCampoPerfilBD = "PV_FORMASPAGO";
                    break;
                case OpcionesDeAutorizacion.PV_AutorizarMovimientoCxC:
                    sCampoPerfilBD = "PV_AUTORIZARCXC";
                    break;
                case OpcionesDeAutorizacion.PV_AutorizarMovimientoAlmacen:
                    sCampoPerfilBD = "PV_AUTORIZARALM";
                    break;
                case OpcionesDeAutorizacion.PV_AutorizarBloqueoApartados:
                    sCampoPerfilBD = "PV_BLOQUEARAPAR";
                    break;
                case OpcionesDeAutorizacion.FF_PasswordEnComandas:
                    sCampoPerfilBD = "FF_PWCOMANDAS";
                    break;
                case OpcionesDeAutorizacion.FF_TransfCuentaMoverMesa:
                    sCampoPerfilBD = "FF_MOVSMESACUENTA";
                    break;
                case OpcionesDeAutorizacion.CP_BorrarModulo:
                    sCampoPerfilBD = "CP_BORRARMODULO";
                    break;
                case OpcionesDeAutorizacion.CP_TraspasosDePresupuesto:
                    sCampoPerfilBD = "CP_TRASPRESUP";
                    break;
                case OpcionesDeAutorizacion.CP_AutorizarRequisicion:
                    sCampoPerfilBD = "CP_AUTORIZAREQS";
                    break;
                case OpcionesDeAutorizacion.CP_AutorizarOrdenCompra:
                    sCampoPerfilBD = "CP_AUTORIZAOCOM";
                    break;
                case OpcionesDeAutorizacion.CP_AutorizarRemision:
                    sCampoPerfilBD = "CP_AUTORIZAREMS";
                    break;
                case OpcionesDeAutorizacion.CP_AutorizarRecepcion:
                    sCampoPerfilBD = "CP_AUTORIZARECP";
                    break;
                case OpcionesDeAutorizacion.CP_SurtirRequisicion:
                    sCampoPerfilBD = "CP_SURTIRREQS";
                    break;
                case OpcionesDeAutorizacion.CP_AutorizarMovimientoCxP:
                    sCampoPerfilBD = "CP_AUTORIZARCXP";
                    break;
                case OpcionesDeAutorizacion.CP_AutorizarComplementoOC:
                    sCampoPerfilBD = "CP_COMPLEMENTO";
                    break;
                case OpcionesDeAutorizacion.GT_BorrarModulo:
                    sCampoPerfilBD = "GT_BORRARMODULO";
                    break;
                case OpcionesDeAutorizacion.GT_AutorizarMovimientoGastos:
                    sCampoPerfilBD = "GT_AUTORIZARGTOS";
                    break;
                case OpcionesDeAutorizacion.GT_AutorizarMovimientoTesoreria:
                    sCampoPerfilBD = "GT_AUTORIZARTESOR";
                    break;
                case OpcionesDeAutorizacion.GT_CancelarConciliacion:
                    sCampoPerfilBD = "GT_CANCELARCONCIL";
                    break;
                case OpcionesDeAutorizacion.GT_ReabrirConciliacion:
                    sCampoPerfilBD = "GT_REABRIRCONCIL";
                    break;
                default:
                    sCampoPerfilBD = "";
                    break;
            }
            // An unmapped option is denied silently, before any profile lookup.
            if (sCampoPerfilBD.Length == 0)
                return false;
            // A user with no row or an empty TIP_USU is denied here, also without a message.
            if (!ObtenerPerfilDeUsuario(ref iCodigoDePerfil,Cadena))
                return false;
            con = Conexiones.Conexion(Cadena);
            // The profile byte is concatenated as a plain number, so profile 3 gives COD_PERFIL=3.
            // If the profile has no row, the permission is denied with the message.
            Reg = Conexiones.DevuelveDataReader(con, "SELECT (" + sCampoPerfilBD + ") AS CAMPO_PERMISO FROM tblPerfilPermisos WHERE COD_PERFIL=" + iCodigoDePerfil + ";");
            if (Reg.HasRows)
            {
                Reg.Read();
                if (Convert.ToString(Reg.GetValue(0)) != null)
                {
                    // Any value whose text is not "0" grants the permission.
                    if (Reg.GetValue(0).ToString() != "0")
                        PermisoAutorizacion = true;
                }
            }
            con.Close();
            if (!PermisoAutorizacion && bMostrarMensajes)
                _ = MessageBox.Show(sMensajePorUsar, "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return PermisoAutorizacion;
        }

        /// <summary>
        /// Devuelve el codigo de usuario de acuerdo a la contraseña ingresada
        /// </summary>
        /// <param name="Cadena">Contiene la cadena de conexión</param>
        /// <returns>Regresa el código del usuario</returns>
        private string ObtenerCodigoDeUsuario(String Cadena)
        {
            DbDataReader Reg;
            string Result = "";
            string sPasswordEncriptada = "";
            // The field is cleared first, so a failed lookup leaves both the field and the result
            // empty for the callers' Length check.
            sCodigoDeUsuario = "";

            // The typed password is encrypted and compared with the stored form. Nothing stored is
            // decrypted on this path.
            sPasswordEncriptada = Encadenar(true, sPasswordDelUsuario);
            DbConnection con = Conexiones.Conexion(Cadena);
            // When several users share the same stored password, the first row the database
            // returns decides the user.
            Reg = Conexiones.DevuelveDataReader(con, "SELECT COD_USU,(PASS" + iNumeroPasswordCompara + "_USU) AS PSSWRD FROM tblUsuarios WHERE PASS" + iNumeroPasswordCompara + "_USU='" + TextoSQL(sPasswordEncriptada) + "';");
            if (Reg.HasRows)
            {
                Reg.Read();
                // The C# comparison is exact. A row that the database matched, but whose text
                // differs, for example only in letter case under a case-insensitive collation, is
                // rejected with the same message.
                if (Convert.ToString(Reg.GetValue(1)) == sPasswordEncriptada)
                {
                    Result = Reg.GetValue(0).ToString() ?? "";
                    sCodigoDeUsuario = Result;
                }
                else if (bMostrarMensajes)
                    _ = MessageBox.Show("No se encontró el usuario o la contraseña es incorrecta", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else if (bMostrarMensajes)
                _ = MessageBox.Show("No se encontró el usuario o la contraseña es incorrecta", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            con.Close();
            return Result;
        }

        /// <summary>
        /// Encadena la cadena proporcionada como parámetro y realiza algún cambio de acuerdo a la variable proporcionada
        /// </summary>
        /// <param name="bOn">Variable de encriptación (Encripta/Desencripta)</param>
        /// <param name="sCadena">Contiene la cadena que se debe encadenar</param>
        /// <returns>Regresa la cadena de acuerdo al parámetro seleccionado</returns>
        private string Encadenar(bool bOn, string sCadena)
        {
            // Empty input is returned unchanged in both directions.
            string Result = sCadena;
            if (Result.Length > 0)
            {
                clsRegistros cRegistros = new clsRegistros();
                if (bOn)
                    Result = cRegistros.Encriptar(Result);
                else if (Result.Length > 10)
                    Result = cRegistros.Desencriptar(Result);
            }
            return Result;
        }

        /// <summary>
        /// Obtiene el perfil del usuario seleccionado
        /// </summary>
        /// <param name="iCodigoDePerfil">Variable que guarda el código del perfil dentro del usuario indicado</param>
        /// <param name="Cadena">Contiene la cadena de conexión</param>
        /// <returns>Regresa el perfil del usuario seleccionado</returns>
        private bool ObtenerPerfilDeUsuario(ref byte iCodigoDePerfil, String Cadena)
        {
            DbDataReader Reg;
            bool Result = false;
            DbConnection con = Conexiones.Conexion(Cadena);
            // The byte is reset before the query, so every false result leaves it at 0.
            iCodigoDePerfil = 0;
            Reg = Conexiones.DevuelveDataReader(con, "SELECT TIP_USU FROM tblUsuarios WHERE COD_USU='" + TextoSQL(sCodigoDeUsuario) + "';");
            if (Reg.HasRows)
            {
                Reg.Read();
                // An empty TIP_USU counts as no profile.
                if (Convert.ToString(Reg.GetValue(0)) != null && Reg.GetValue(0).ToString().Length > 0)
                {
                    // TIP_USU must be the text of a whole number from 0 to 255. Any other text
                    // makes Convert.ToByte throw instead of returning false.
                    iCodigoDePerfil = Convert.ToByte(Reg.GetValue(0).ToString());
                    Result = true;
                }
            }
            con.Close();
            return Result;
        }

        /// <summary>
        /// Valida que el usuario seleccionado sea de estatus Operativo
        /// </summary>
        /// <param name="Cadena">Contiene la cadena de conexión</param>
        /// <returns>Regresa si el estatus es válido</returns>
        private bool EstatusValido(String Cadena)
        {
            DbDataReader Reg;
            bool Result = false;
            DbConnection con = Conexiones.Conexion(Cadena);
            Reg = Conexiones.DevuelveDataReader(con, "SELECT ESTATUS FROM tblUsuarios WHERE COD_USU='" + TextoSQL(sCodigoDeUsuario) + "';");
            if (Reg.HasRows)
            {
                Reg.Read();
                // Status "8" or "9" is rejected, and so is a missing user row. Any other status
                // text is accepted.
                if (Convert.ToString(Reg.GetValue(0)) != null && Reg.GetValue(0).ToString() != "8" && Reg.GetValue(0).ToString() != "9")
                    Result = true;
            }
            con.Close();
            if (!Result && bMostrarMensajes)
                _ = MessageBox.Show("Usuario cancelado", "Información", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            return Result;
        }

        /// <summary>
        /// Prepara un valor de texto para usarse dentro de una sentencia SQL entre comillas simples
        /// </summary>
        /// <param name="sValor">Contiene el valor por preparar</param>
        /// <returns>Regresa el valor con las comillas simples duplicadas</returns>
        private static string TextoSQL(string sValor)
        {
            // Single quotes are doubled, so d'a becomes d''a. A null value becomes empty text.
            return (sValor ?? "").Replace("'", "''");
        }
    }
}

namespace PS_Conexiones
{
    /// <summary>
    /// Connection helpers shared by the permission checks. Each caller opens a connection, reads
    /// the returned reader and closes the connection itself.
    /// </summary>
    static class Conexiones
    {

        /// <summary>
        /// This is overwritten by every Conexion call, including calls that fail to open, and holds
        /// the string actually used, after any rebuild.
        /// </summary>
        public static string sCadenaDeConexionGlobal = "";
        /// <summary>
        /// Only the most recent error text is kept.
        /// </summary>
        public static string sMensajeDeError = "";

        /// <summary>
        /// Inicia la conexión automáticamente de acuerdo a la cadena proporcionada como parámetro.
        /// </summary>
        /// <param name="sCadenaDeConexion">Variable que contiene la cadena de conexión.</param>
        /// <returns>Regresa una variable de tipo Connection para su uso en la aplicación actual.</returns>
        public static DbConnection Conexion(String sCadenaDeConexion)
        {
            DbConnection cnxEmpresas;
            byte bytManejadorBDEmpresas = 0;
            // This never yields 0, so the overload below always gets 2, 3 or 4.
            bytManejadorBDEmpresas = DevuelveManejadorBaseDeDatos(sCadenaDeConexion);
            cnxEmpresas = Conexion(sCadenaDeConexion, bytManejadorBDEmpresas);
            return cnxEmpresas;
        }

        /// <summary>
        /// Obtiene la conexión a la base de datos de acuerdo a la cadena de conexión proporcionada, devuelve la conexión creada
        /// </summary>
        /// <param name="sCadenaDeConexion">Cadena con la que va a ser iniciada la conexión.</param>
        /// <param name="bytManejadorBDEmpresas">Base de datos con la que la cadena se va a ser iniciada.</param>
        /// <returns>Regresa el objeto de conexión a la base de datos.</returns>
        public static DbConnection Conexion(string sCadenaDeConexion, byte bytManejadorBDEmpresas)
        {
            DbConnection Conexion = null;
            DbProviderFactory factory = null;
            // The re-detection only takes effect when a caller passes 0 directly.
            if (bytManejadorBDEmpresas == 0)
                bytManejadorBDEmpresas = DevuelveManejadorBaseDeDatos(sCadenaDeConexion);
            if (bytManejadorBDEmpresas == 3)
            {
                string sCreaCadenaDeConexion = "";
                string sStrDataSource = "";
                string sStrInitialCatalog = "";
                string sUserID = "";
                string sPassword = "";
                string[] lstPartesDeCadena;
                lstPartesDeCadena = sCadenaDeConexion.Split(';');
                // The rebuild uses split parts 1, 3, 4 and 5; parts 0 and 2 are dropped. Each used
                // part must be long enough for its Substring, or this throws outside the try
                // below.
                if (lstPartesDeCadena.Length >= 6)
                {
                    // Part 5 minus its first 13 characters becomes the server. Parts 4 and 3 lose
                    // their first character and are then inserted as whole key=value pairs.
                    sStrDataSource = lstPartesDeCadena[5].Substring(13);
                    sStrInitialCatalog = lstPartesDeCadena[4].Substring(1);
                    sUserID = lstPartesDeCadena[3].Substring(1);
                    string[] lstPasswordYLlave = lstPartesDeCadena[1].Split('=');
                    // Everything after the first '=' is kept, so "Password=a=b" yields a=b: the
                    // key is 8 characters long and Substring(9) keeps the rest.
                    sPassword = lstPartesDeCadena[1].Substring(lstPasswordYLlave[0].Length + 1);
                    // Persist Security Info=False makes SqlClient drop the password from
                    // ConnectionString once the connection is open. The string still starts with
                    // "Server=", so DevuelveDataReader still detects SQL Server.
                    sCreaCadenaDeConexion = "Server=" + sStrDataSource + ";" + sStrInitialCatalog + ";Persist Security Info=False;" + sUserID + ";Password=" + sPassword + ";";
                }
                else
                    sCreaCadenaDeConexion = sCadenaDeConexion;
                sCadenaDeConexion = sCreaCadenaDeConexion;
            }
            try
            {
                // GetFactory finds a provider only by its invariant name, so System.Data.OleDb,
                // System.Data.SqlClient and System.Data.Odbc must be registered with
                // DbProviderFactories before the first call. Otherwise it throws, and this method
                // returns null.
                factory = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytManejadorBDEmpresas));
                Conexion = factory.CreateConnection();
                Conexion.ConnectionString = sCadenaDeConexion;
                Conexion.Open();
            }
            catch (Exception er)
            {
                // When opening fails, the method returns null and leaves the exception text in
                // sMensajeDeError.
                if (Conexion != null)
                    Conexion = null;
                sMensajeDeError = er.ToString();
            }
            sCadenaDeConexionGlobal = sCadenaDeConexion;
            return Conexion;
        }

        /// <summary>
        /// Obtiene el manejador de base de datos que se está utilizando en la cadena de conexión actual
        /// </summary>
        /// <param name="sCadenaDeConexion">Variable que contiene la cadena de conexión.</param>
        /// <returns>Retorna el manejador del motor de base de datos (0 = Desconocido, 2 = Access, 3 = SQLServer, 4 = ODBC)</returns>
        public static byte DevuelveManejadorBaseDeDatos(string sCadenaDeConexion)
        {
            byte bytManejadorBD = 0;
            // The test is on the string's prefix only. "DSN=x" gives 4, and any string without the
            // Jet or DSN prefix is treated as SQL Server, so 0 is never returned.
            if (sCadenaDeConexion.StartsWith("Provider=Microsoft.Jet.OLEDB"))
                bytManejadorBD = 2;
            else if (sCadenaDeConexion.StartsWith("DSN="))
                bytManejadorBD = 4;
            else
                bytManejadorBD = 3;
            return bytManejadorBD;
        }

        /// <summary>
        /// Obtiene el manejador de la base de datos seleccionada
        /// </summary>
        /// <param name="bytManejadorBaseDeDatos">Manejador de la base de datos (0 = Desconocido, 2 = Access, 3 = SQLServer, 4 = ODBC)</param>
        /// <returns>Regresa el manejador del motor de base de datos</returns>
        public static string ManejadorSeleccionado(byte bytManejadorBaseDeDatos)
        {
            string sManejadorSeleccionado = "";
            // Any code other than 2, 3 or 4 gives an empty provider name.
            switch (bytManejadorBaseDeDatos)
            {
                case 2: //BaseDatoAccess
                    sManejadorSeleccionado = "System.Data.OleDb";
                    break;
                case 3: //BaseDatoSQLServer
                    sManejadorSeleccionado = "System.Data.SqlClient";
                    break;
                case 4: //BaseDatoODBC
                    sManejadorSeleccionado = "System.Data.Odbc";
                    break;
                default:
                    break;
            }
            return sManejadorSeleccionado;
        }

        /// <summary>
        /// Ejecuta una instrucción SQL de acuerdo a la conexión seleccionada, regresa un DataReader de acuerdo a la consulta ejecutada
        /// </summary>
        /// <param name="cnxBaseDatos">Contiene la conexión de la base de datos seleccionada.</param>
        /// <param name="sSentencia">Contiene la sentencia SQL por ejecutar.</param>
        /// <returns>Regresa un objeto DataReader de acuerdo a la ejecución de la sentencia SQL.</returns>
        public static DbDataReader DevuelveDataReader(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbDataReader Reg;
            DbProviderFactory factory = null;
            byte bytTipoDeBaseDeDatos = 0;
            // The provider is detected again from the connection's current string, so the command
            // type matches the one Conexion created.
            bytTipoDeBaseDeDatos = DevuelveManejadorBaseDeDatos(cnxBaseDatos.ConnectionString);
            factory = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytTipoDeBaseDeDatos));
            DbCommand drComando = factory.CreateCommand();
            drComando.CommandText = sSentencia;
            drComando.Connection = cnxBaseDatos;
            // The reader is returned while it is still open and depends on the connection staying
            // open. Callers read it first and then close the connection.
            Reg = drComando.ExecuteReader();
            drComando.Dispose();
            return Reg;
        }

        /// <summary>
        /// Ejecuta una instrucción SQL y obtiene un DataTable de acuerdo a la operación realizada.
        /// </summary>
        /// <param name="cnxBaseDatos">Contiene la conexión de la base de datos seleccionada.</param>
        /// <param name="sSentencia">Contiene la sentencia SQL por ejecutar.</param>
        /// <returns>Regresa un objeto DataTable de acuerdo a la ejecución de la sentencia SQL.</returns>
        public static DataTable DevuelveDataTable(DbConnection cnxBaseDatos, string sSentencia)
        {
            DbDataAdapter daAdaptador;
            DataTable Tbl;
            DbProviderFactory factory = null;
            byte bytTipoDeBaseDeDatos = 0;
            bytTipoDeBaseDeDatos = DevuelveManejadorBaseDeDatos(cnxBaseDatos.ConnectionString);
            factory = DbProviderFactories.GetFactory(ManejadorSeleccionado(bytTipoDeBaseDeDatos));
            /// Set a command object
            DbCommand cmdDatos = factory.CreateCommand();
            // This method catches nothing, so SQL errors reach the caller. Fill opens a closed
            // connection for the read and closes it again afterwards.
            cmdDatos.CommandText = sSentencia;
            cmdDatos.Connection = cnxBaseDatos;
            /// Create a DataAdapter object to read the records
            daAdaptador = factory.CreateDataAdapter();
            daAdaptador.SelectCommand = cmdDatos;
            /// Create a DataTable
            Tbl = new DataTable();
            /// Populate the DataTable by using the Fill method
            daAdaptador.Fill(Tbl);
            /// Close the Command object
            cmdDatos.Dispose();
            return Tbl;
        }

        /// <summary>
        /// Busca un resultado de cadena de acuerdo a la instrucción SQL especificada 
        /// </summary>
        /// <param name="cnxBaseDatos">Contiene la conexión de la base de datos seleccionada.</param>
        /// <param name="sSentencia">Contiene la sentencia SQL por ejecutar.</param>
        /// <returns>Regresa una cadena de datos de acuerdo a la ejecución de la sentencia SQL.</returns>
        public static string DevuelveValorConSentencia(DbConnection cnxBaseDatos, string sSentencia)
        {
            // The command comes from the connection itself, so no provider detection is needed
            // here.
            DbCommand cmdDatos = cnxBaseDatos.CreateCommand();
            cmdDatos.CommandText = sSentencia;
            DbDataReader drLector = cmdDatos.ExecuteReader();
            string sCadenaDeResultados;
            string sResultado = "";
            sCadenaDeResultados = "";
            if (drLector.HasRows)
            {
                // Only column 0 of the last row is kept. For rows "A" and "B", the result is "B".
                // No rows gives empty text.
                while (drLector.Read())
                    sCadenaDeResultados = drLector.GetValue(0).ToString();
                sResultado = sCadenaDeResultados;
            }
            drLector.Close();
            drLector.Dispose();
            cmdDatos.Dispose();
            return sResultado;
        }

        /// <summary>
        /// Ejecuta la sentencia SQL de acuerdo a la conexión seleccionada (NO OBTIENE NINGÚN RESULTADO).
        /// </summary>
        /// <param name="cnxBaseDatos">Contiene la conexión de la base de datos seleccionada.</param>
        /// <param name="sSentencia">Contiene la sentencia SQL por ejecutar.</param>
        /// <returns>Regresa si la operación se realizó correctamente (no revisa errores en la sentencia).</returns>
        public static bool EjecutaSentencia(DbConnection cnxBaseDatos, string sSentencia)
        {
            int iRegistrosAfectados = 0;
            // The affected-row count is discarded. Only success or failure is returned.
            bool bInstruccionEjecutada = EjecutaSentencia(cnxBaseDatos, sSentencia, ref iRegistrosAfectados);
            return bInstruccionEjecutada;
        }

        /// <summary>
        /// Ejecuta la sentencia SQL de acuerdo a la conexión seleccionada, obtiene la cantidad de registros afectados.
        /// </summary>
        /// <param name="cnxBaseDatos">Contiene la conexión de la base de datos seleccionada.</param>
        /// <param name="sSentencia">Contiene la sentencia SQL por ejecutar.</param>
        /// <param name="iRegistrosAfectados">Contiene la variable en la que se va a regresar la cantidad de registros afectados.</param>
        /// <returns>Regresa si la operación se realizó correctamente (no revisa errores de sintaxis en la instrucción).</returns>
        public static bool EjecutaSentencia(DbConnection cnxBaseDatos, string sSentencia, ref int iRegistrosAfectados)
        {
            DbDataReader drLector;
            bool bInstruccionEjecutada = false;
            // An empty statement returns false without touching the connection.
            if (sSentencia != "")
            {
                DbCommand cmdInstruccion = cnxBaseDatos.CreateCommand();
                cmdInstruccion.CommandText = sSentencia;
                try
                {
                    drLector = cmdInstruccion.ExecuteReader();
                    // RecordsAffected is -1 for a SELECT, so the count is meaningful only for
                    // INSERT, UPDATE and DELETE.
                    iRegistrosAfectados = drLector.RecordsAffected;
                    bInstruccionEjecutada = true;
                    drLector.Close();
                    drLector.Dispose();
                }
                catch (Exception err)
                {
                    // On failure, the count is reset to 0, the method returns false and the error
                    // text is stored in sMensajeDeError.
                    iRegistrosAfectados = 0;
                    bInstruccionEjecutada = false;
                    sMensajeDeError = err.ToString();
                }
                cmdInstruccion.Dispose();
            }
            return bInstruccionEjecutada;
        }
    }
}
