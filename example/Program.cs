using System;
using PS_PermisosNET;

namespace Ejemplo
{
    /// <summary>
    /// Ejemplo de un programa que llama a Permisos: valida la contraseña de un usuario, su acceso a una opción
    /// del punto de venta y las autorizaciones que le da su perfil
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Uso: Ejemplo.exe CadenaDeConexion CodigoDeUsuario Contraseña OpcionDelMenu
        /// </summary>
        /// <param name="args">Cadena de conexión, código de usuario, contraseña (campo 2) y nombre de la opción del menú</param>
        /// <returns>Regresa 0, o 1 si faltan argumentos</returns>
        public static int Main(string[] args)
        {
            // Extra arguments past the fourth are ignored; with fewer, nothing touches the
            // database.
            if (args.Length < 4)
            {
                Console.WriteLine("Uso: Ejemplo.exe CadenaDeConexion CodigoDeUsuario Contraseña OpcionDelMenu");
                return 1;
            }
            Permisos cPermisos = new Permisos();
            // The 2 selects the second password column, as in the tests where CAJERO's second
            // password is "cajero".
            Console.WriteLine("Contraseña válida: " + cPermisos.ValidarUsuarioContrasena(args[0], 2, args[1], args[2], false));
            Console.WriteLine("Acceso a '" + args[3] + "' en el punto de venta: " + cPermisos.AccesoUsuario(args[0], false, Permisos.PSProyectos.PuntoDeVenta, args[3], args[1], false));
            Console.Write("Autorizaciones del perfil:");
            // Every defined value is queried separately, so each one costs its own call.
            foreach (Permisos.OpcionesDeAutorizacion Opcion in Enum.GetValues(typeof(Permisos.OpcionesDeAutorizacion)))
            {
                // Ninguna is skipped before any call because of the short-circuit.
                if (Opcion != Permisos.OpcionesDeAutorizacion.Ninguna && cPermisos.AutorizacionUsuario(args[0], false, Opcion, args[1], false))
                    Console.Write(" " + Opcion);
            }
            Console.WriteLine();
            // The exit code is 0 even when the user is rejected.
            return 0;
        }
    }
}
